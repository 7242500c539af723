namespace AppFrm;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Events;
using AppFrm.ApplicationDb.Core;
using AppFrm.Core.Abstractions;
using AppFrm.Core.ApplicationMigration;
using AppFrm.Core.AuditLogging;
using AppFrm.Core.Database;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.Enums;
using AppFrm.Core.Module;
using AppFrm.Core.Security;
using AppFrm.Core.User;
using AppFrm.Database;
using AppFrm.Hubs;
using AppFrm.Stubs;

public class Program
{
    /// <summary>
    /// The assembly that holds each provider's migrations: this one, CoreDbContext's for PostgreSQL
    /// and SqlServerCoreDbContext's for SQL Server.
    /// </summary>
    public static Dictionary<EfCoreProvider, string> AssemblyNames { get; } = new()
    {
        [EfCoreProvider.Npgsql] = typeof(Program).Assembly.GetName().Name,
        [EfCoreProvider.SqlServer] = typeof(Program).Assembly.GetName().Name
    };

    /// <summary>
    /// Builds the application with the connection entry that Database:DefaultConnectionStringName
    /// names; its passwords are the protected forms that `pw` prints. configureServices lets modules
    /// add their services (SignalR processors, migration handlers) before the application is built.
    /// </summary>
    public static WebApplication CreateApplication(string[] args, Action<IServiceCollection> configureServices = null)
    {
        var builder = WebApplication.CreateBuilder(args);

        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
            .MinimumLevel.Override("Microsoft.Hosting.Lifetime", LogEventLevel.Information)
            .WriteTo.Console()
            .CreateLogger();
        builder.Services.AddSerilog();

        builder.Services.AddApplicationFrameworkDataProtection(builder.Configuration.GetSection("DataProtection").Get<AppFrmDataProtectionOptions>());

        var databaseOptions = builder.Configuration.GetSection("Database").Get<DatabaseOptions>();
        var connectionStringParameters = databaseOptions?.ConnectionStrings?.Find(c => c.ConnectionStringName == databaseOptions.DefaultConnectionStringName)
            ?? throw new DatabaseOptionsException($"Database:ConnectionStrings has no entry named '{databaseOptions?.DefaultConnectionStringName}'.");
        builder.Services.AddSingleton<IConnectionStringParametersProvider>(new ConnectionStringParametersProvider(connectionStringParameters));
        builder.Services.AddSingleton<IConnectionStringBuilder, ProtectedPasswordConnectionStringBuilder>();
        builder.Services.AddSingleton<IDbConnectionFactory, DbConnectionFactory>();
        builder.Services.Configure<SqlProviderOptions>(options =>
        {
            options.ConnectionStringParameters = connectionStringParameters;
            options.AssemblyNames = AssemblyNames;
        });

        builder.Services.AddAuthentication(AccessTokenAuthenticationHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, AccessTokenAuthenticationHandler>(AccessTokenAuthenticationHandler.SchemeName, null);
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddSingleton<ICurrentUserProvider, CurrentUserProvider>();
        builder.Services.AddSignalR();
        builder.Services.AddSingleton<IUserIdProvider, SubjectUserIdProvider>();
        builder.Services.AddSingleton<ISignalR, HubContextSignalR>();
        builder.Services.AddSingleton<IApplicationDatabaseConnectionStateService, ApplicationDatabaseConnectionStateService>();

        builder.Services.AddCoreModule<CoreDbContextFactory>(builder.Configuration,
            builder.Configuration.GetValue<int>("FileDownloadTokens:TokenExpirationInMinutes"),
            builder.Configuration.GetValue<int>("FileDownloadTokens:CleanupPeriodInMinutes"),
            serviceProvider => serviceProvider.GetRequiredService<CoreDbContextFactory>(),
            builder.Configuration["FileSharePath"]);
        builder.Services.AddScoped<CoreDbContextFactory>();
        builder.Services.AddScoped<IUserSpecificDbContextFactory<CoreDbContext>>(serviceProvider => serviceProvider.GetRequiredService<CoreDbContextFactory>());
        builder.Services.AddScoped<IApplicationDatabaseInitializer, ApplicationDatabaseInitializerBase<CoreDbContext>>();
        configureServices?.Invoke(builder.Services);

        var app = builder.Build();
        app.Services.GetRequiredService<IAuditLogServiceProvider>().ServiceProvider = app.Services;
        app.UseAuthentication();
        app.MapHub<NotificationHub>(NotificationHub.Path);
        return app;
    }

    /// <summary>
    /// `pw` prints the protected passwords and exits; with no arguments the passwords are checked,
    /// the database initialized and migrated, and the application runs until it is stopped.
    /// </summary>
    public static async Task Main(string[] args)
    {
        var app = CreateApplication(args);
        if (!new CredentialsManager(app.Services, CredentialsManager.BuildDbCredentials()).ReadEncryptValidateCredentials(args))
        {
            return;
        }

        var connectionStateService = app.Services.GetRequiredService<IApplicationDatabaseConnectionStateService>();
        connectionStateService.SetCredentialsEntered();
        using (var scope = app.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IApplicationDatabaseInitializer>().InitializeDatabaseAsync(app.Configuration["Database:CollationName"]);
            await scope.ServiceProvider.GetRequiredService<IApplicationMigrationsService<ApplicationDataMigration>>().MigrateApplicationAsync();
            await scope.ServiceProvider.GetRequiredService<IApplicationMigrationsService<DataContainerDefinitionMigration>>().MigrateApplicationAsync();
        }

        connectionStateService.State = ApplicationDatabaseConnectionState.DatabaseInitialized;
        await app.RunAsync();
    }
}
