namespace AppFrm.ApplicationDb.Core;

using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Options;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.User;
using AppFrm.Database;

/// <summary>
/// Creates CoreDbContexts as one of the configured database users, or over a given connection.
/// </summary>
public class CoreDbContextFactory : IDomainSpecificDbContextFactory<ICoreDbContext>, IUserSpecificDbContextFactory<CoreDbContext>
{
    private readonly IConnectionStringBuilder _connectionStringBuilder;
    private readonly SqlProviderOptions _sqlProviderOptions;
    private readonly ICurrentUserProvider _currentUserProvider;

    public CoreDbContextFactory(IConnectionStringBuilder connectionStringBuilder, IOptions<SqlProviderOptions> sqlProviderOptions,
        ICurrentUserProvider currentUserProvider)
    {
        _connectionStringBuilder = connectionStringBuilder;
        _sqlProviderOptions = sqlProviderOptions.Value;
        _currentUserProvider = currentUserProvider;
    }

    public EfCoreProvider EfCoreProvider => _sqlProviderOptions.ConnectionStringParameters.EfCoreProvider;

    public CoreDbContext CreateDbContext(string userType = "Default") =>
        CreateDbContext(new DbContextOptionsBuilder<CoreDbContext>()
            .UseSqlProvider(_connectionStringBuilder, _sqlProviderOptions.ConnectionStringParameters, userType, _sqlProviderOptions.AssemblyNames)
            .Options);

    public CoreDbContext CreateDbContext(IDbConnection dbConnection)
    {
        var optionsBuilder = new DbContextOptionsBuilder<CoreDbContext>();
        optionsBuilder.UseSqlProvider(dbConnection, EfCoreProvider, _sqlProviderOptions.AssemblyNames);
        return CreateDbContext(optionsBuilder.Options);
    }

    /// <summary>
    /// On SQL Server the context is a SqlServerCoreDbContext, whose migrations are the SQL Server set.
    /// </summary>
    private CoreDbContext CreateDbContext(DbContextOptions<CoreDbContext> options) =>
        EfCoreProvider == EfCoreProvider.SqlServer ? new SqlServerCoreDbContext(options, _currentUserProvider) : new CoreDbContext(options, _currentUserProvider);

    ICoreDbContext IDomainSpecificDbContextFactory<ICoreDbContext>.CreateDbContext(string userType) => CreateDbContext(userType);

    ICoreDbContext IDomainSpecificDbContextFactory<ICoreDbContext>.CreateDbContext(IDbConnection dbConnection) => CreateDbContext(dbConnection);
}

/// <summary>
/// For `dotnet ef`: a PostgreSQL context on this machine, without a password, as DbMigrator.
/// </summary>
public class CoreDbContextDesignTimeFactory : IDesignTimeDbContextFactory<CoreDbContext>
{
    public CoreDbContext CreateDbContext(string[] args) => CreateDbContext(EfCoreProvider.Npgsql);

    /// <summary>
    /// A context of the provider on this machine, without a password, as DbMigrator.
    /// </summary>
    internal static CoreDbContext CreateDbContext(EfCoreProvider efCoreProvider) =>
        new CoreDbContextFactory(new UnprotectedPasswordConnectionStringBuilder(), new DesignTimeSqlProviderOptions(new SqlProviderOptions
        {
            ConnectionStringParameters = new()
            {
                EfCoreProvider = efCoreProvider,
                Server = "localhost",
                Database = "appfrm",
                Users = [new() { Type = "DbMigrator", UserName = "appfrm" }]
            },
            AssemblyNames = Program.AssemblyNames
        }), new CurrentUserProvider(new HttpContextAccessor())).CreateDbContext("DbMigrator");
}

/// <summary>
/// For `dotnet ef --context SqlServerCoreDbContext`: a SQL Server context on this machine, without a
/// password, as DbMigrator; generating migrations needs no server.
/// </summary>
public class SqlServerCoreDbContextDesignTimeFactory : IDesignTimeDbContextFactory<SqlServerCoreDbContext>
{
    public SqlServerCoreDbContext CreateDbContext(string[] args) =>
        (SqlServerCoreDbContext)CoreDbContextDesignTimeFactory.CreateDbContext(EfCoreProvider.SqlServer);
}
