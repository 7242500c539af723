namespace AppFrm.Core.ApplicationMigration;

/// <summary>
/// Marker for the migration families; handlers and migration services are selected by it.
/// </summary>
public interface IApplicationMigrationType
{
}
