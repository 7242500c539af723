/*
 * Runs the application migrations of one migration type.
 */
namespace AppFrm.Core.ApplicationMigration;

public interface IApplicationMigrationsService<TApplicationMigrationType> where TApplicationMigrationType : IApplicationMigrationType
{
    Task MigrateApplicationAsync();
}
