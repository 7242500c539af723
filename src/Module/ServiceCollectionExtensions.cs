/*
 * Registers the core module's services, options and background services in a dependency injection
 * container, and sets up ASP.NET Core data protection with keys persisted to a folder.
 * AddCoreModule adds singleton, scoped and transient services, binds option sections from
 * configuration and registers the caller's context factory delegate. The newer data protection
 * overload takes an options object. The obsolete one builds that object from the "DataProtection"
 * configuration section and passes it on. AddSignalRProcessor registers a processor type and
 * records its topic through a static call on SignalRProcessorFactory.
 */
using AppFrm.BackgroundServices;
using AppFrm.Core.Abstractions;
using AppFrm.Core.ApplicationMigration;
using AppFrm.Core.AuditLogging;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.FileDownloadTokens;
using AppFrm.Core.Helpers;
using AppFrm.Core.Maintenance;
using AppFrm.Core.Security;
using AppFrm.Core.SqlPermissions;
using AppFrm.Core.User;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.FeatureManagement;
using System.Diagnostics.CodeAnalysis;
using Serilog;

namespace AppFrm.Core.Module;

public static class ServiceCollectionExtensions
{
  public static void AddCoreModule<TCoreDbContextFactory>(
    this IServiceCollection services, IConfiguration configuration, int tokenExpirationInMinutes,
    int cleanupPeriodInMinutes, Func<IServiceProvider, IDomainSpecificDbContextFactory<ICoreDbContext>> factoryFunc, string fileSharePath,
    bool isUserDeletionAllowed = false
    )
    where TCoreDbContextFactory : class, IDomainSpecificDbContextFactory<ICoreDbContext>
  {
    // Feature flags are read from the "FeatureToggles" configuration section.
    services.AddFeatureManagement(configuration.GetSection("FeatureToggles"));

    services.AddScoped<SignalRProcessorFactory>();

    services.AddSingleton<IDateTimeProvider, DateTimeProvider>();
    services.AddSingleton<IFileSystemRepository, FileSystemRepository>();

    services.AddSingleton<IOnlineUsersRepository, OnlineUsersRepository>();
    // Resolves the provider interface to the same singleton instance as the repository. The `as`
    // cast yields null if that instance does not implement IOnlineUsersProvider.
    services.AddSingleton<IOnlineUsersProvider>(service =>
      service.GetRequiredService<IOnlineUsersRepository>() as IOnlineUsersProvider);

    services.AddTransient<IFileDownloadTokenService, FileDownloadTokenService>();

    // Throws ArgumentException for a null, empty or whitespace path. The registrations above this
    // check are already in the collection when it throws.
    if (string.IsNullOrWhiteSpace(fileSharePath))
    {
      throw new ArgumentException("The fileSharePath is null or whitespace", "fileSharePath");
    }
    
    // These options come from method arguments captured by the delegates, not from configuration.
    // The values are fixed when the module is added.
    services.Configure<FileSettingsOptions>(options => { options.FileSharePath = fileSharePath; });
    services.Configure<FileDownloadTokenOptions>(options =>
    {
      options.TokenExpirationInMinutes = tokenExpirationInMinutes;
      options.CleanupPeriodInMinutes = cleanupPeriodInMinutes;
    });
    services.Configure<MaintenanceOptions>(configuration.GetSection("Maintenance"));

    services.Configure<UserManagementOptions>(options => { options.IsUserDeletionAllowed = isUserDeletionAllowed; });

    // The factory delegate runs once per scope. Its result is registered under the delegate's
    // return type, IDomainSpecificDbContextFactory<ICoreDbContext>.
    services.AddScoped(serviceProvider => factoryFunc(serviceProvider));

    services.AddBackgroundTaskScheduler(configuration);

    services.AddScoped<IApplicationMigrationsService<ApplicationDataMigration>,
      ApplicationMigrationsService<ApplicationDataMigration>>();
    services.AddScoped<IApplicationMigrationsService<DataContainerDefinitionMigration>,
      ApplicationMigrationsService<DataContainerDefinitionMigration>>();

    services.AddAuditLog();

    services.AddTransient<IModuleSqlPermissionProvider, CoreModuleSqlPermissionProvider>();
    services.AddTransient<ISqlPermissionValidator, SqlPermissionValidator>();

    // Both hosted services are added through the same helper used for the scheduler's
    // configuration above.
    services.AddBackgroundService<MaintenanceBackgroundService>();
    services.AddBackgroundService<FileDownloadTokenCleanupBackgroundService>();

    services.Configure<SqlPermissionValidatorOptions>(configuration.GetSection("SqlPermissionValidator"));
  }

  /// <summary>
  /// Add AppFrm's DataProtection
  /// </summary>
  /// <param name="services">The IServiceCollection object</param>
  public static void AddApplicationFrameworkDataProtection(this IServiceCollection services,
    AppFrmDataProtectionOptions appFrmDataProtectionOptions)
  {
    // Logs each option, writing "[null]" in place of a null string. The certificate password is
    // not logged.
    Log.Information("appFrmDataProtectionOptions.ApplicationName: " + (appFrmDataProtectionOptions.ApplicationName ?? "[null]"));
    Log.Information("appFrmDataProtectionOptions.KeyFolderName: " + (appFrmDataProtectionOptions.KeyFolderName ?? "[null]"));
    Log.Information($"appFrmDataProtectionOptions.ProtectByCertificate: {appFrmDataProtectionOptions.ProtectByCertificate}");
    Log.Information("appFrmDataProtectionOptions.ProtectorCertificateFileName: " + (appFrmDataProtectionOptions.ProtectorCertificateFileName ?? "[null]"));
    Log.Information("appFrmDataProtectionOptions.TopLevelPurpose: " + (appFrmDataProtectionOptions.TopLevelPurpose ?? "[null]"));

    services.Configure<AppFrmDataProtectionServiceOptions>(options =>
    {
      options.TopLevelPurpose = appFrmDataProtectionOptions.TopLevelPurpose;
    });

    // The DataProtection's keys are in a location outside of the application and can be shared across multiple applications
    IDataProtectionBuilder dataProtectionBuilder = services.AddDataProtection()
      .PersistKeysToFileSystem(new DirectoryInfo(appFrmDataProtectionOptions.KeyFolderName));

    // The application name is set only when it is non-blank. Otherwise the data protection default
    // stays in place.
    if (!string.IsNullOrWhiteSpace(appFrmDataProtectionOptions.ApplicationName))
    {
      dataProtectionBuilder.SetApplicationName(appFrmDataProtectionOptions.ApplicationName);
    }

    // When enabled, the certificate is loaded from the file with the given password, and persisted
    // keys are encrypted with it.
    if (appFrmDataProtectionOptions.ProtectByCertificate)
    {
      dataProtectionBuilder.ProtectKeysWithCertificate(new X509Certificate2(
        appFrmDataProtectionOptions.ProtectorCertificateFileName,
        appFrmDataProtectionOptions.ProtectorCertificatePassword));
    }

    // The service is a singleton, so one instance serves the whole application.
    services.AddSingleton<IAppFrmDataProtectionService, AppFrmDataProtectionService>();
  }

  /// <summary>
  /// Add AppFrm's DataProtection
  /// </summary>
  /// <param name="services">The IServiceCollection object</param>
  [Obsolete("This method will be removed in a future version. Use AddApplicationFrameworkDataProtection(this IServiceCollection services, AppFrmDataProtectionOptions appFrmDataProtectionOptions) instead.")]
  public static void AddApplicationFrameworkDataProtection(this IServiceCollection services, IConfiguration configuration, bool isDevelopment)
  {

    string binDir = BinDirectoryHelper.GetBinDirectory();
    // Without the `!`, a missing "DataProtection:KeyFolderName" would be flagged at compile time.
    // At run time it makes Replace throw in development, and DirectoryInfo reject null otherwise.
    string? keyFolderName = configuration.GetValue<string>("DataProtection:KeyFolderName");
    // In development, "{binFolder}" in the folder name is replaced by the bin directory. For
    // example, "{binFolder}/keys" becomes "<bin>/keys". Outside development the value is used as
    // written.
    services.AddApplicationFrameworkDataProtection(new AppFrmDataProtectionOptions()
    {
      ApplicationName = configuration.GetValue<string>("DataProtection:ApplicationName"),
      KeyFolderName = isDevelopment ? keyFolderName!.Replace("{binFolder}", binDir) : keyFolderName!,
      TopLevelPurpose = configuration.GetValue<string>("DataProtection:TopLevelPurpose"),
      ProtectByCertificate = configuration.GetValue<bool>("DataProtection:ProtectByCertificate"),
      ProtectorCertificateFileName = configuration.GetValue<string>("DataProtection:ProtectorCertificateFileName"),
      ProtectorCertificatePassword = configuration.GetValue<string>("DataProtection:ProtectorCertificatePassword")
    });

    // This adds a second descriptor for the same interface and implementation. Resolving a single
    // instance uses the last one registered.
    services.AddSingleton<IAppFrmDataProtectionService, AppFrmDataProtectionService>();
  }

  /// <summary>
  /// Callers get the "AppFrmSignalR" diagnostic and must suppress it to use this method.
  /// </summary>
  [Experimental("AppFrmSignalR")]
  public static void AddSignalRProcessor<T>(this IServiceCollection services, string topic)
    where T : class, ISignalRProcessor
  {
    services.AddTransient<T>();

    // AddTopic is static, so the topic-to-type mapping is held on the factory type rather than in
    // this service collection.
    SignalRProcessorFactory.AddTopic<T>(topic);
  }
}
