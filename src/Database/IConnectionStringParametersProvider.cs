/*
 * Exposes connection string parameters and sets the password for one database user type.
 */
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.Database;

public interface IConnectionStringParametersProvider
{
    ConnectionStringParameters ConnectionStringParameters { get; }

    void SetUserPassword(string userType, string password);
}
