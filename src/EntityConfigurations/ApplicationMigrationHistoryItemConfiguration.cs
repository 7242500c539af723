/*
 * Configures how Entity Framework Core stores migration history rows: a key on a property named Id
 * given by string, UTC conversion of AppliedAt, and a column size of 63 characters for the
 * migration type.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.AspNetCore.Identity;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.EntityConfigurations;

public class ApplicationMigrationHistoryItemConfiguration : IEntityTypeConfiguration<ApplicationMigrationHistoryItem>
{
    public void Configure(EntityTypeBuilder<ApplicationMigrationHistoryItem> builder)
    {
        // This is a surrogate key to avoid rewritting the first migration SQL statements
        builder.HasKey("Id");

        builder.Property(e => e.AppliedAt).HasConversion(new UtcDateTimeConverter());
        builder.Property(e => e.ApplicationMigrationType).HasMaxLength(63);
    }
}
