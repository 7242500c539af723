/*
 * Configures the role entity's links to the user-role join rows and to role claims. Both links are
 * required and use restricted delete, so a role that still has user-role or claim rows cannot be
 * deleted until those rows are removed. The role's two timestamps go through the UTC converter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.AspNetCore.Identity;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.EntityConfigurations;

public class ApplicationRoleConfiguration : IEntityTypeConfiguration<ApplicationRole>
{
    public void Configure(EntityTypeBuilder<ApplicationRole> builder)
    {
            // Each Role can have many entries in the UserRole join table
            builder.HasMany<IdentityUserRole<string>>(r => r.Users).WithOne().HasForeignKey(r => r.RoleId).IsRequired().OnDelete(DeleteBehavior.Restrict);

            // Each Role can have many associated RoleClaims
            builder.HasMany<IdentityRoleClaim<string>>(r => r.Claims).WithOne().HasForeignKey(c => c.RoleId).IsRequired().OnDelete(DeleteBehavior.Restrict);

            // Created and updated dates use UtcDateTimeConverter, as the other entity
            // configurations here do.
            builder.Property(r => r.CreatedDate).HasConversion(new UtcDateTimeConverter());
            builder.Property(r => r.UpdatedDate).HasConversion(new UtcDateTimeConverter());
    }
}
