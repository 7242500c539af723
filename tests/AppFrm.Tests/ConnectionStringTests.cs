/*
 * Checks how connection strings are built from ConnectionStringParameters for SQL Server and
 * PostgreSQL, that a password protected for one user type can't be read for another, how the
 * parameters provider checks new passwords, and that the connection state service releases
 * credential waiters once.
 */
using AppFrm.Core.Database;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.Enums;
using AppFrm.Database;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AppFrm.Tests;

[Collection("app")]
public class ConnectionStringTests(AppFixture fixture)
{
    /// <summary>
    /// Two users, Default with name and password and Reports with integrated security; no
    /// DbMigrator user is defined, which the throwing cases rely on.
    /// </summary>
    private static ConnectionStringParameters Parameters(EfCoreProvider provider) => new()
    {
        EfCoreProvider = provider,
        Server = "db1",
        Port = 1433,
        Database = "App",
        Misc = "Connection Timeout=60",
        Users = [new() { Type = "Default", UserName = "u", Password = "p" }, new() { Type = "Reports", IntegratedSecurity = true }]
    };

    [Fact]
    public void BuildsSqlServerAndPostgreSqlForms()
    {
        var builder = new UnprotectedPasswordConnectionStringBuilder();

        // The SQL Server form joins server and port with a comma, and Misc always comes last.
        Assert.Equal("Server=db1,1433; Database=App; User Id=u; Password=p; Connection Timeout=60",
            builder.BuildConnectionString(Parameters(EfCoreProvider.SqlServer), "Default"));
        // includeDatabaseName false drops the Database part, and integrated security takes the
        // place of user id and password.
        Assert.Equal("Server=db1,1433; Integrated Security=true; Connection Timeout=60",
            builder.BuildConnectionString(Parameters(EfCoreProvider.SqlServer), "Reports", includeDatabaseName: false));
        // The PostgreSQL form gives Host and Port as separate keys.
        Assert.Equal("Host=db1; Port=1433; Database=App; User Id=u; Password=p; Connection Timeout=60",
            builder.BuildConnectionString(Parameters(EfCoreProvider.Npgsql), "Default"));
        // Asking for a user type that isn't in Users throws.
        Assert.Throws<InvalidOperationException>(() => builder.BuildConnectionString(Parameters(EfCoreProvider.Npgsql), "DbMigrator"));
    }

    [Fact]
    public void ProtectedPasswordOfAnotherUserTypeThrows()
    {
        var builder = fixture.App.Services.GetRequiredService<IConnectionStringBuilder>();
        var parameters = Parameters(EfCoreProvider.Npgsql);
        // Protected under Default, so building for Default yields the plain password.
        parameters.Users[0].Password = builder.ProtectPassword("Default", "secret");

        Assert.EndsWith("Password=secret; Connection Timeout=60", builder.BuildConnectionString(parameters, "Default"));
        // The same password protected under DbMigrator can't be decrypted when read as Default.
        parameters.Users[0].Password = builder.ProtectPassword("DbMigrator", "secret");
        Assert.Throws<PasswordDecryptionException>(() => builder.BuildConnectionString(parameters, "Default"));
    }

    [Fact]
    public void SetUserPasswordRejectsUnknownTypesAndBlankPasswords()
    {
        var provider = new ConnectionStringParametersProvider(Parameters(EfCoreProvider.Npgsql));

        provider.SetUserPassword("Default", "new");
        Assert.Equal("new", provider.ConnectionStringParameters.Users[0].Password);
        // An unknown user type is rejected, and a password of only whitespace is rejected with
        // ParamName "password".
        Assert.Throws<ArgumentException>(() => provider.SetUserPassword("DbMigrator", "new"));
        Assert.Equal("password", Assert.Throws<ArgumentException>(() => provider.SetUserPassword("Default", " ")).ParamName);
    }

    [Fact]
    public async Task CredentialsEnteredReleasesWaitersOnce()
    {
        var state = new ApplicationDatabaseConnectionStateService();
        // Waiting before credentials are entered stays pending until SetCredentialsEntered.
        var waiter = state.WaitCredentialsEnteredAsync();
        Assert.False(waiter.IsCompleted);

        state.SetCredentialsEntered();
        await waiter;
        Assert.Equal(ApplicationDatabaseConnectionState.DatabaseCredentialsEntered, state.State);
        // Once set, later waits complete at once, and setting a second time throws.
        Assert.True(state.WaitCredentialsEnteredAsync().IsCompleted);
        Assert.Throws<InvalidOperationException>(state.SetCredentialsEntered);
        // A service that starts in DatabaseInitialized state has its wait complete at once.
        Assert.True(new ApplicationDatabaseConnectionStateService(ApplicationDatabaseConnectionState.DatabaseInitialized).WaitCredentialsEnteredAsync().IsCompleted);
    }
}
