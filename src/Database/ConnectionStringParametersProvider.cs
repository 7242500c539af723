/*
 * Holds one ConnectionStringParameters instance, rejecting null, and lets a user's password be
 * filled in afterwards. SetUserPassword rejects blank arguments, then writes the password into the
 * matching user object in place. Anyone who already holds the parameters therefore sees the new
 * password.
 */
using AppFrm.Core.EntityFramework;

namespace AppFrm.Core.Database;

public class ConnectionStringParametersProvider: IConnectionStringParametersProvider
{
    private readonly ConnectionStringParameters _connectionStringParameters;
    
    public ConnectionStringParametersProvider(ConnectionStringParameters connectionStringParameters)
    {
        _connectionStringParameters = connectionStringParameters ??
                                                   throw new ArgumentNullException(nameof(connectionStringParameters), "connectionStringParameters is null");

    }
    
    public ConnectionStringParameters ConnectionStringParameters => _connectionStringParameters;
    
    public void SetUserPassword(string userType, string password)
    {
        if (string.IsNullOrWhiteSpace(userType))
        {
            throw new ArgumentException("userType is null or whitespace", nameof(userType));
        }
        if (string.IsNullOrWhiteSpace(password))
        {
            throw new ArgumentException("password is null or whitespace", nameof(password));
        }
        // The match on Type is exact and case-sensitive; if several users share the type, only the
        // first is updated.
        var u = _connectionStringParameters.Users.FirstOrDefault(u => u.Type == userType);
        if (u == null)
        {
            throw new ArgumentException($"{nameof(userType)}={userType} is not found in the {nameof(_connectionStringParameters)}");
        }

        u.Password = password;
    }    
}
