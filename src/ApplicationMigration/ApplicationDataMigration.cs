/*
 * An empty class whose only role is to implement IApplicationMigrationType.
 */
namespace AppFrm.Core.ApplicationMigration;

public class ApplicationDataMigration: IApplicationMigrationType
{
    
}
