/*
 * Checks database setup. Running initialization again on the shared PostgreSQL database leaves
 * every migration applied, the model in sync and pgcrypto installed. An application built for SQL
 * Server at a port nothing listens on fails initialization but writes a permission script, and its
 * contexts carry their own single migration. The collation and full-text checks don't support
 * PostgreSQL.
 */
using System.Net;
using System.Net.Sockets;
using AppFrm.ApplicationDb.Core;
using AppFrm.Core.Database;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AppFrm.Tests;

[Collection("app")]
public class DatabaseInitializationTests(AppFixture fixture)
{
    [Fact]
    public async Task PostgreSqlInitializationCreatesTheTablesOnce()
    {
        // A second initialization after the fixture's must change nothing.
        await AppFixture.InitializeDatabaseAsync(fixture.App);

        using var db = fixture.CreateDbContext();
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        Assert.False(db.Database.HasPendingModelChanges());
        Assert.Equal(db.Database.GetMigrations(), await db.Database.GetAppliedMigrationsAsync());
        // Counting rows with a negative Id only proves the tables exist and can be queried.
        Assert.Equal(0, await db.MaintenanceEvents.CountAsync(e => e.Id < 0));
        Assert.Equal(0, await db.AuditLogs.CountAsync(e => e.Id < 0));
        // The cast to int and the alias "Value" let SqlQueryRaw<int> map the single column.
        Assert.Equal(1, await db.Database.SqlQueryRaw<int>("SELECT count(*)::int AS \"Value\" FROM pg_extension WHERE extname = 'pgcrypto'").SingleAsync());
    }

    /// <summary>
    /// The application that Program builds on SQL Server, at a closed port on this machine.
    /// </summary>
    private static async Task WithSqlServerApplicationAsync(Func<WebApplication, string, Task> test)
    {
        // Binding port 0 gets a free port from the OS; stopping the listener leaves that port
        // closed, so connections to it fail quickly.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var folder = Directory.CreateTempSubdirectory("appfrm-sqlserver").FullName;
        // The audit data provider is process-wide: keep the PostgreSQL application's one.
        var auditDataProvider = Audit.Core.Configuration.DataProvider;
        try
        {
            // Connect Timeout=2 keeps the failing connection attempts short; await using disposes
            // the app before the finally block runs.
            await using var app = AppFixture.CreateApplication(folder, "--Database:ConnectionStrings:0:EfCoreProvider=SqlServer",
                "--Database:ConnectionStrings:0:Server=localhost", $"--Database:ConnectionStrings:0:Port={closedPort}",
                "--Database:ConnectionStrings:0:Misc=Connect Timeout=2; Encrypt=false",
                "--Database:ConnectionStrings:0:Users:0:UserName=app_default", "--Database:ConnectionStrings:0:Users:1:UserName=app_migrator");
            await test(app, folder);
        }
        finally
        {
            Audit.Core.Configuration.DataProvider = auditDataProvider;
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public Task SqlServerWithoutPermissionsWritesTheScriptAndStops() => WithSqlServerApplicationAsync(async (app, folder) =>
    {
        // Initialization throws because it can't connect, but the permission script is still
        // written under the appdata folder.
        await Assert.ThrowsAsync<ApplicationDatabaseInitializerException>(() => AppFixture.InitializeDatabaseAsync(app));

        var script = await File.ReadAllLinesAsync(Path.Combine(folder, "appdata", "SqlPermissionValidator", "BeforeMigrationSqlPermissions.sql"));
        Assert.StartsWith("-- Script generated at", script[0]);
        Assert.Contains("CREATE USER [app_default] FOR LOGIN [app_default]", script);
        Assert.Contains("GRANT DELETE ON DATABASE::[appfrm_test] TO [app_default]", script);
        Assert.Contains("CREATE USER [app_migrator] FOR LOGIN [app_migrator]", script);
        Assert.Contains("GRANT ALTER ON DATABASE::[appfrm_test] TO [app_migrator]", script);
        Assert.Contains("GRANT CREATE TABLE TO [app_migrator]", script);
        // The header, then CREATE USER and every GRANT: 4 for Default, 10 for DbMigrator.
        Assert.Equal(1 + 1 + 4 + 1 + 10, script.Length);
    });

    [Fact]
    public Task SqlServerContextsHaveTheSqlServerMigrations() => WithSqlServerApplicationAsync((app, _) =>
    {
        using var scope = app.Services.CreateScope();
        var factory = scope.ServiceProvider.GetRequiredService<CoreDbContextFactory>();
        // The factory returns the SQL Server context type both by user type and over a given
        // connection.
        using var db = Assert.IsType<SqlServerCoreDbContext>(factory.CreateDbContext("DbMigrator"));
        using var overConnection = factory.CreateDbContext(new SqlConnection(db.Database.GetConnectionString()));
        Assert.IsType<SqlServerCoreDbContext>(overConnection);

        var migrations = db.Database.GetMigrations().ToList();
        // The SQL Server context has one migration, and it isn't one of the PostgreSQL context's
        // migrations.
        Assert.Single(migrations);
        using var postgreSql = fixture.CreateDbContext();
        Assert.DoesNotContain(migrations.Single(), postgreSql.Database.GetMigrations());
        Assert.False(db.Database.HasPendingModelChanges());
        // The script is generated from the migrations alone, so it works although no server is
        // reachable.
        var script = db.GetService<IMigrator>().GenerateScript();
        Assert.Contains("CREATE TABLE [AuditLogs]", script);
        Assert.Contains("CREATE TABLE [FileDownloadTokens]", script);
        Assert.Contains("CREATE TABLE [MaintenanceEvents]", script);
        return Task.CompletedTask;
    });

    [Fact]
    public async Task CollationAndFullTextChecksAreSqlServerOnly()
    {
        using var db = fixture.CreateDbContext();

        // On PostgreSQL the full-text check returns false and the collation check throws
        // NotImplementedException.
        Assert.False(DatabaseFullTextSearchValidator.Valide(db));
        await Assert.ThrowsAsync<NotImplementedException>(() => DatabaseCollationValidator.IsValidAsync(db, "C", CancellationToken.None));
    }
}
