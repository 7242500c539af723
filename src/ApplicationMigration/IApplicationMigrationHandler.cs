/*
 * One migration of a given type, identified by a Guid and listing the Guids it depends on.
 */
namespace AppFrm.Core.ApplicationMigration;

public interface IApplicationMigrationHandler<TApplicationMigrationType> where TApplicationMigrationType : IApplicationMigrationType
{
    Guid Id { get; }

    string Description { get; }

    List<Guid> DependsOn { get; }

    Task MigrateAsync();
}
