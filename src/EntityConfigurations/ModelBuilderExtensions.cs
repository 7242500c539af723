/*
 * Applies the core entity configurations to a ModelBuilder in one call. Each ApplyConfiguration
 * runs that class's Configure against the model. The user and role configurations both set up the
 * IdentityUserRole join type, each adding its own required foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.EntityConfigurations;

public static class ModelBuilderExtensions
{
    public static ModelBuilder ApplyCoreConfigurations(this ModelBuilder modelBuilder)
    {
        modelBuilder.ApplyConfiguration(new FileDownloadTokenConfiguration());
        modelBuilder.ApplyConfiguration(new ApplicationUserConfiguration());
        modelBuilder.ApplyConfiguration(new ApplicationRoleConfiguration());
        modelBuilder.ApplyConfiguration(new ApplicationMigrationHistoryItemConfiguration());
        modelBuilder.ApplyConfiguration(new AuditLogConfiguration());
        modelBuilder.ApplyConfiguration(new MaintenanceEventConfiguration());

        // Returns the same builder so this call can be chained with other ModelBuilder calls.
        return modelBuilder;
    }
}
