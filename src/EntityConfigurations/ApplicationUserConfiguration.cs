/*
 * Configures the user entity's links to the user-role join rows and to user claims, both required
 * with restricted delete, so a user that still has role or claim rows cannot be deleted until
 * those rows are removed first. Both timestamps go through the UTC converter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.AspNetCore.Identity;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.EntityConfigurations;

public class ApplicationUserConfiguration : IEntityTypeConfiguration<ApplicationUser>
{
    public void Configure(EntityTypeBuilder<ApplicationUser> builder)
    {
            // Each User can have many entries in the UserRole join table
            builder.HasMany<IdentityUserRole<string>>(u => u.Roles).WithOne().HasForeignKey(r => r.UserId).IsRequired().OnDelete(DeleteBehavior.Restrict);

            // Each User can have many UserClaims
            builder.HasMany<IdentityUserClaim<string>>(u => u.Claims).WithOne().HasForeignKey(c => c.UserId).IsRequired().OnDelete(DeleteBehavior.Restrict);

            // The role configuration converts the same pair of audit dates.
            builder.Property(u => u.CreatedDate).HasConversion(new UtcDateTimeConverter());
            builder.Property(u => u.UpdatedDate).HasConversion(new UtcDateTimeConverter());
    }
}
