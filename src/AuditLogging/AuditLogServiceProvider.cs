/*
 * Holds the service provider from which the audit data provider is built. The constructor builds a
 * default container with a SQL Server connection builder and empty parameters, so ServiceProvider
 * is never null. Initialized stays false until the host assigns a provider through the setter, and
 * the setter works only once.
 */
using AppFrm.Core.Database;
using AppFrm.Core.EntityFramework;
using Microsoft.Extensions.DependencyInjection;

namespace AppFrm.Core.AuditLogging
{
    internal class AuditLogServiceProvider: IAuditLogServiceProvider
    {
        private IServiceProvider _serviceProvider;
        public bool Initialized { get; private set; }
        public AuditLogServiceProvider()
        {
            var services = new ServiceCollection();
            services.AddSingleton<IConnectionStringBuilder, UnprotectedPasswordConnectionStringBuilder>();
            services.AddSingleton<IConnectionStringParametersProvider>(serviceProvider =>
                new ConnectionStringParametersProvider(new()
                {
                    EfCoreProvider = EfCoreProvider.SqlServer,
                    Database = "",
                    ConnectionStringName = "",
                    Misc = "",
                    Server = "",
                    Users = new() { new() { Type = "Default" } }
                }));
            _serviceProvider = services.BuildServiceProvider();

        }
        
        public IServiceProvider ServiceProvider
        {
            get
            {
                return _serviceProvider;
            }
            set
            {
                // The first assignment marks the provider initialized, and any later assignment
                // throws, so the provider cannot be swapped after audit writes have begun.
                if (Initialized)
                {
                    throw new InvalidOperationException("The AuditLogServiceProvider is already initialized");
                }
                _serviceProvider = value;
                Initialized = true;
            }
        }
    }
}
