/*
 * Registers audit logging in a service collection. AddAuditLog registers the transient audit
 * service, a singleton audit log service provider and its startup validator. It then points
 * Audit.NET's global DataProviderFactory at a provider that is built lazily. The application must
 * assign ServiceProvider on the registered IAuditLogServiceProvider before startup completes.
 */
using Audit.Core;
using Microsoft.Extensions.DependencyInjection;

namespace AppFrm.Core.AuditLogging;

public static class ServiceCollectionExtensions
{
    public static IAuditLogServiceProvider AddAuditLogServiceProvider(this IServiceCollection services)
    {
        var auditLogServiceProvider = new AuditLogServiceProvider();
        services.AddSingleton<IAuditLogServiceProvider>(auditLogServiceProvider);
        services.AddHostedService<AuditLogServiceProviderValidator>();

        return auditLogServiceProvider;
    }

    public static void AddAuditLog(this IServiceCollection services)
    {
        services.AddTransient<IAuditLogService, AuditLogService>();
        
        var auditLogDataProviderFactoryProvider = new AuditLogDataProviderFactoryProvider(services.AddAuditLogServiceProvider());
        // Only a method group is assigned, so no connection is built until Audit.NET first asks
        // for a data provider.
        Configuration.DataProviderFactory = auditLogDataProviderFactoryProvider.DataProviderFactory;
        
    }

}
