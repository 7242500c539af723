/*
 * Builds a connection string for a database user type, optionally without the database name, and
 * handles that user type's passwords through ProtectPassword and GetPassword.
 */
namespace AppFrm.Core.EntityFramework;

public interface IConnectionStringBuilder
{
    string BuildConnectionString(ConnectionStringParameters connectionStringParameters, string userType, bool includeDatabaseName = true);

    string GetPassword(string userType, string originalPassword);

    string ProtectPassword(string userType, string password);
}
