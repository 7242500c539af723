/*
 * Builds the application through Program.CreateApplication on temporary folders for keys, files
 * and app data, the appfrm_test database and a loopback port the OS picks, and registers the echo
 * SignalR processor from NotificationHubTests. Before anything connects, each configured database
 * user's password is replaced with the protected form of Password, so connection strings decrypt
 * with this app's own key ring. InitializeAsync has to run in this order: build, empty the public
 * schema through the DbMigrator user, run the database initializer, then start the host.
 * DisposeAsync stops and disposes the host, then removes the folder.
 */
using AppFrm.ApplicationDb.Core;
using AppFrm.Core.Database;
using AppFrm.Core.Module;
using AppFrm.Core.Security;
using AppFrm.Database;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AppFrm.Tests;

/// <summary>
/// The application as Program builds it, on the PostgreSQL database appfrm_test (emptied and
/// initialized once a run), with the passwords stored in protected form as after `pw`, listening on
/// a free loopback port; a test module adds its SignalR processor.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    /// <summary>
    /// Falls back to "appfrm" when APPFRM_DB_PASSWORD is unset; the same plain value is protected
    /// once per user type.
    /// </summary>
    public static readonly string Password = Environment.GetEnvironmentVariable("APPFRM_DB_PASSWORD") ?? "appfrm";

    /// <summary>
    /// Created when the fixture is constructed and deleted recursively in DisposeAsync, so each run
    /// gets fresh keys and files.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("appfrm-tests").FullName;

    public WebApplication App { get; private set; }

    public static WebApplication CreateApplication(string folder, params string[] args)
    {
        // Port 0 in --urls lets the OS choose a free port; any extra args are appended after these
        // defaults.
        var app = Program.CreateApplication([
            $"--DataProtection:KeyFolderName={folder}/keys", $"--FileSharePath={folder}/files", $"--APP_DATA_PATH={folder}/appdata",
            "--Database:ConnectionStrings:0:Database=appfrm_test", "--urls=http://127.0.0.1:0", .. args],
            services => services.AddSignalRProcessor<NotificationHubTests.EchoProcessor>(NotificationHubTests.Topic));
        var protection = app.Services.GetRequiredService<IAppFrmDataProtectionService>();
        var parameters = app.Services.GetRequiredService<IConnectionStringParametersProvider>();
        // Protection is bound to the user type, so each user's password must be protected under
        // its own type or building that user's connection string fails.
        foreach (var user in parameters.ConnectionStringParameters.Users)
        {
            parameters.SetUserPassword(user.Type, protection.Protect(Password, user.Type));
        }

        return app;
    }

    /// <summary>
    /// The userType picks which configured user the context connects as; the caller disposes the
    /// returned context.
    /// </summary>
    public CoreDbContext CreateDbContext(string userType = "Default")
    {
        using var scope = App.Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<CoreDbContextFactory>().CreateDbContext(userType);
    }

    public async Task InitializeAsync()
    {
        App = CreateApplication(Folder);
        using (var db = CreateDbContext("DbMigrator"))
        {
            // Dropping and recreating the schema removes everything earlier runs left, so the
            // initializer starts from an empty database.
            await db.Database.ExecuteSqlRawAsync("DROP SCHEMA public CASCADE; CREATE SCHEMA public;");
        }

        await InitializeDatabaseAsync(App);
        await App.StartAsync();
    }

    /// <summary>
    /// Static so that applications other than the fixture's can be initialized too; the collation
    /// name comes from configuration.
    /// </summary>
    public static async Task InitializeDatabaseAsync(WebApplication app)
    {
        using var scope = app.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IApplicationDatabaseInitializer>().InitializeDatabaseAsync(app.Configuration["Database:CollationName"]);
    }

    public async Task DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
        Directory.Delete(Folder, true);
    }
}

/// <summary>
/// Every test class marked [Collection("app")] shares one AppFixture, and xUnit runs the tests of
/// one collection one after another.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
