/*
 * Configures the audit log table: a generated key, UTC conversion of the insert time, and column
 * sizes for the text fields.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.AspNetCore.Identity;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.EntityConfigurations;

public class AuditLogConfiguration : IEntityTypeConfiguration<AuditLog>
{
    public void Configure(EntityTypeBuilder<AuditLog> builder)
    {
        builder.HasKey(e => e.Id);
        // ValueGeneratedOnAdd lets EF Core or the database supply Id on insert, so new log entries
        // leave it at its default.
        builder.Property(e => e.Id).ValueGeneratedOnAdd();
        // These lengths set the column sizes, so longer values will not fit their columns.
        builder.Property(e => e.CallerMethod).HasMaxLength(200);
        builder.Property(e => e.AspNetUsers_Id).HasMaxLength(50);
        builder.Property(e => e.EventType).HasMaxLength(75);
        builder.Property(e => e.InsertedDate).HasConversion(new UtcDateTimeConverter());
        builder.Property(e => e.Message).HasMaxLength(400);
    }
}
