/*
 * Initializes the application database using the given collation name.
 */
namespace AppFrm.Database;

public interface IApplicationDatabaseInitializer
{
    Task InitializeDatabaseAsync(string collationName);
}
