/*
 * Creates raw ADO.NET connections from the single parameter set exposed by the injected provider.
 * CreateConnection asks the connection string builder for the string belonging to the requested
 * user type, then wraps it in an NpgsqlConnection or SqlConnection depending on the configured
 * provider. The connection is only constructed here and returned unopened; the caller opens and
 * disposes it.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Npgsql;
using AppFrm.Core.Database;

namespace AppFrm.Core.EntityFramework;

/// <summary>
/// Azért kell ez, hogy a Migrator elvégezhesse a munkáját. Erre azért van szükség, mert még a DB nem lett megosztva a felhasználókkal.
/// Tehát az elsődleges ConnectionString beburkolója.
/// </summary>
public class DbConnectionFactory : IDbConnectionFactory
{
    private readonly IConnectionStringBuilder connectionStringBuilder;
    private readonly IConnectionStringParametersProvider connectionStringParametersProvider;

    public DbConnectionFactory(IConnectionStringBuilder connectionStringBuilder, IConnectionStringParametersProvider connectionStringParametersProvider)
    {
        this.connectionStringBuilder = connectionStringBuilder;
        this.connectionStringParametersProvider = connectionStringParametersProvider;
    }
    public IDbConnection CreateConnection(string userType)
    {
        var connectionString = connectionStringBuilder.BuildConnectionString(
            connectionStringParametersProvider.ConnectionStringParameters,
            userType);

        // The provider decides the connection class, so the parameters must name Npgsql or
        // SqlServer. Any other value throws InvalidOperationException, but only after the
        // connection string has already been built.
        return connectionStringParametersProvider.ConnectionStringParameters.EfCoreProvider == EfCoreProvider.Npgsql
            ? new NpgsqlConnection(connectionString)
            : connectionStringParametersProvider.ConnectionStringParameters.EfCoreProvider == EfCoreProvider.SqlServer
                ? new SqlConnection(connectionString)
                : throw new InvalidOperationException($"Unknown provider type: {connectionStringParametersProvider.ConnectionStringParameters.EfCoreProvider}");
    }
}
