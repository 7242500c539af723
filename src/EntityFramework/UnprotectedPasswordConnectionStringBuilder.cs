/*
 * Turns a ConnectionStringParameters record and a user type into a provider-specific connection
 * string. BuildConnectionString picks the matching user entry and resolves its password through
 * the virtual GetPassword, then hands off to the PostgreSQL or SQL Server formatter. Both
 * formatters join "key=value" parts with "; ". Subclasses change password handling only by
 * overriding GetPassword and ProtectPassword, which here return their input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppFrm.Core.EntityFramework;

public class UnprotectedPasswordConnectionStringBuilder : IConnectionStringBuilder
{
    public UnprotectedPasswordConnectionStringBuilder()
    {
    }

    /// <summary>
    /// Egy connection string szintű gyűjteményből vagyis a connectionname rekordból felépíti az igényelt jelszó beluleteket és bekolvölve a jelszót a visszatérési érték egy speciális cadatabase kapcsoaltio stringet jelent
    /// </summary>
    /// <param name="connectionStringParameters"></param>
    /// <param name="userType"></param>
    /// <param name="includeDatabaseName"></param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    public string BuildConnectionString(ConnectionStringParameters connectionStringParameters, string userType, bool includeDatabaseName = true)
    {
        // Only the first entry with the given Type is used when duplicates exist; no match throws
        // InvalidOperationException.
        var match = connectionStringParameters.Users.FirstOrDefault(u => u.Type == userType) ??
                    throw new InvalidOperationException("User name and password not found for Type=" + userType);

        // With integrated security the stored password is never read, so GetPassword, including a
        // decrypting override, is skipped.
        string decryptedPassword = match.IntegratedSecurity ?
            string.Empty :
            GetPassword(userType, match.Password);

        return connectionStringParameters.EfCoreProvider switch
        {
            EfCoreProvider.Npgsql => BuildForPostgres(connectionStringParameters, match, decryptedPassword, includeDatabaseName),
            EfCoreProvider.SqlServer => BuildForMsSql(connectionStringParameters, match, decryptedPassword, includeDatabaseName),
            _ => throw new InvalidOperationException("Unknown efCoreProvider=" + connectionStringParameters.EfCoreProvider),
        };
    }

    private static string BuildForMsSql(ConnectionStringParameters connectionStringParameters, UserNamePassword user, string password, bool includeDatabaseName)
    {
        var parts = new List<string>();

        // SQL Server takes the port after a comma: for Server "db" and Port 1433 this gives
        // "Server=db,1433"; without a port it gives just "Server=db".
        var portString = connectionStringParameters.Port.HasValue ? $",{connectionStringParameters.Port}" : "";
        var serverString = connectionStringParameters.Server + portString;

        parts.Add("Server=" + serverString);

        if (includeDatabaseName)
        {
            parts.Add("Database=" + connectionStringParameters.Database);
        }

        if (user.IntegratedSecurity)
        {
            parts.Add("Integrated Security=true");
        }
        else
        {
            parts.Add("User Id=" + user.UserName);
            parts.Add("Password=" + password);
        }

        if (connectionStringParameters.Misc != null)
        {
            parts.Add(connectionStringParameters.Misc);
        }

        // For example "Server=db,1433; Database=App; Integrated Security=true" when the user has
        // integrated security and Misc is null.
        return string.Join("; ", parts);
    }

    private static string BuildForPostgres(ConnectionStringParameters connectionStringParameters, UserNamePassword user, string password, bool includeDatabaseName)
    {
        // PostgreSQL puts the port in its own "Port=" part rather than after the host.
        var parts = new List<string> { "Host=" + connectionStringParameters.Server };

        if (connectionStringParameters.Port.HasValue)
        {
            parts.Add($"Port={connectionStringParameters.Port}");
        }

        if (includeDatabaseName)
        {
            parts.Add("Database=" + connectionStringParameters.Database);
        }

        // This formatter always writes User Id and Password, whatever IntegratedSecurity says, so
        // an integrated-security entry ends up with an empty Password part.
        parts.Add("User Id=" + user.UserName);
        parts.Add("Password=" + password);

        if (connectionStringParameters.Misc != null)
        {
            parts.Add(connectionStringParameters.Misc);
        }


        return string.Join("; ", parts);
    }

    /// <summary>
    /// Returns the password unchanged; a protecting subclass overrides this to produce the stored
    /// form.
    /// </summary>
    public virtual string ProtectPassword(string userType, string password)
    {
        return password;
    }

    /// <summary>
    /// BuildConnectionString calls this for each non-integrated user, so an override here changes
    /// how every stored password is read.
    /// </summary>
    public virtual string GetPassword(string userType, string originalPassword)
    {
        return originalPassword;
    }
}
