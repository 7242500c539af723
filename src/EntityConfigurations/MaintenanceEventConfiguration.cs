/*
 * Configures the maintenance event table with an Id key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.AspNetCore.Identity;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.EntityConfigurations;

public class MaintenanceEventConfiguration : IEntityTypeConfiguration<MaintenanceEvent>
{
    public void Configure(EntityTypeBuilder<MaintenanceEvent> builder)
    {
        builder.HasKey(e => e.Id);
        // All six lifecycle and audit dates of an event (created, updated, planned start, started,
        // finished, canceled) go through the same UTC converter, so every one of them is stored
        // and read back as UTC.
        builder.Property(e => e.CreatedDate).HasConversion(new UtcDateTimeConverter());
        builder.Property(e => e.UpdatedDate).HasConversion(new UtcDateTimeConverter());
        builder.Property(e => e.StartedDate).HasConversion(new UtcDateTimeConverter());
        builder.Property(e => e.PlannedStartDate).HasConversion(new UtcDateTimeConverter());
        builder.Property(e => e.FinishedDate).HasConversion(new UtcDateTimeConverter());
        builder.Property(e => e.CanceledDate).HasConversion(new UtcDateTimeConverter());
    }
}
