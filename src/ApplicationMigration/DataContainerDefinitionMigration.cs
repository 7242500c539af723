/*
 * Empty marker type, used as a type argument to group migration handlers and their service.
 */
namespace AppFrm.Core.ApplicationMigration;

public class DataContainerDefinitionMigration : IApplicationMigrationType
{
}
