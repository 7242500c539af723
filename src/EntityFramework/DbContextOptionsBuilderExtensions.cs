/*
 * Points Entity Framework options at PostgreSQL or SQL Server and sets the migrations assembly for
 * the chosen provider. The first two overloads build a connection string for a user type through
 * an IConnectionStringBuilder and choose the provider from the parameters. The third attaches an
 * existing connection object. The fourth resolves the builder from dependency injection and
 * delegates to the second overload. In every overload, assemblyNames must contain an entry for the
 * provider in use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace AppFrm.Core.EntityFramework;

public static class DbContextOptionsBuilderExtensions
{
    public static DbContextOptionsBuilder<TDbContext> UseSqlProvider<TDbContext>(
        this DbContextOptionsBuilder<TDbContext> options,
        IConnectionStringBuilder connectionStringBuilder,
        ConnectionStringParameters connectionStringParameters,
        string userType,
        Dictionary<EfCoreProvider, string> assemblyNames) where TDbContext : DbContext
    {
        // The lookup happens before the switch, so a provider missing from assemblyNames raises
        // KeyNotFoundException even when the provider itself is unknown.
        var assemblyName = assemblyNames[connectionStringParameters.EfCoreProvider];

        return connectionStringParameters.EfCoreProvider switch
        {
            EfCoreProvider.Npgsql => options.UseNpgsql(connectionStringBuilder.BuildConnectionString(connectionStringParameters, userType),
                npg => npg.MigrationsAssembly(assemblyName)),
            EfCoreProvider.SqlServer => options.UseSqlServer(connectionStringBuilder.BuildConnectionString(connectionStringParameters, userType),
                sql => sql.MigrationsAssembly(assemblyName)),
            _ => throw new InvalidOperationException("Unknown EfCoreProvider:" + connectionStringParameters.EfCoreProvider),
        };
    }

    public static DbContextOptionsBuilder UseSqlProvider(
        this DbContextOptionsBuilder options,
        IConnectionStringBuilder connectionStringBuilder,
        ConnectionStringParameters connectionStringParameters,
        string userType,
        Dictionary<EfCoreProvider, string> assemblyNames)
    {
        return connectionStringParameters.EfCoreProvider switch
        {
            EfCoreProvider.Npgsql => options.UseNpgsql(connectionStringBuilder.BuildConnectionString(connectionStringParameters, userType),
                npgsqlOptions => npgsqlOptions.MigrationsAssembly(assemblyNames[connectionStringParameters.EfCoreProvider])),

            EfCoreProvider.SqlServer => options.UseSqlServer(connectionStringBuilder.BuildConnectionString(connectionStringParameters, userType),
                sqlOptions => sqlOptions.MigrationsAssembly(assemblyNames[connectionStringParameters.EfCoreProvider])),

            _ => throw new InvalidOperationException("Unknown EfCoreProvider:" + connectionStringParameters.EfCoreProvider),
        };
    }

    public static DbContextOptionsBuilder UseSqlProvider(
        this DbContextOptionsBuilder options,
        IDbConnection dbConnection,
        EfCoreProvider efCoreProvider,
        Dictionary<EfCoreProvider, string> assemblyNames)
    {
        // The branch is chosen by the runtime type of the connection, not by efCoreProvider.
        // efCoreProvider only selects the migrations assembly name, so both arguments must agree.
        // Any other connection class throws.
        switch (dbConnection)
        {
            case SqlConnection sqlConnection:
                return options.UseSqlServer(
                    sqlConnection,
                    sqlOptions => sqlOptions.MigrationsAssembly(assemblyNames[efCoreProvider]));

            case NpgsqlConnection npgsqlConnection:
                return options.UseNpgsql(
                    npgsqlConnection,
                    npgsqlOptions => npgsqlOptions.MigrationsAssembly(assemblyNames[efCoreProvider]));

            default:
                throw new InvalidOperationException($"Unknown dbConnection");
        }
    }

    public static DbContextOptionsBuilder UseSqlProvider(
    this DbContextOptionsBuilder optionsBuilder,
    IServiceProvider serviceProvider,
    ConnectionStringParameters connectionStringParameters,
    string userType,
    Dictionary<EfCoreProvider, string> assemblyNames)
    {
        // GetRequiredService throws if no IConnectionStringBuilder is registered, so the protected
        // or unprotected builder chosen at registration decides how passwords are read.
        var connectionStringBuilder = serviceProvider.GetRequiredService<IConnectionStringBuilder>();

        UseSqlProvider(
            optionsBuilder,
            connectionStringBuilder,
            connectionStringParameters,
            userType,
            assemblyNames);

        // The options builder is configured in place and returned, so calls can be chained.
        return optionsBuilder;
    }
}
