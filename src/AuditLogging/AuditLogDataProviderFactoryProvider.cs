/*
 * Builds the Audit.NET data provider that writes audit events into an AuditLogs table, and caches
 * it. On the first call, DataProviderFactory takes the connection string builder and parameters
 * from the audit log service provider's container and builds a connection string for the "Default"
 * user. It then picks a PostgreSQL or SQL Server provider according to the configured EF Core
 * provider. Later calls return the cached instance, and the audit log service provider must be
 * initialized before the first call.
 */
using Audit.Core;
using Audit.SqlServer.Configuration;
using Audit.SqlServer.Providers;
using AppFrm.Core.Database;
using AppFrm.Core.EntityFramework;
using Audit.PostgreSql.Configuration;
using Audit.PostgreSql.Providers;
using Microsoft.Extensions.DependencyInjection;

namespace AppFrm.Core.AuditLogging
{
    internal class AuditLogDataProviderFactoryProvider
    {
        private readonly IAuditLogServiceProvider _auditLogServiceProvider;
        /// <summary>
        /// Null until the first successful call; after that, every call returns this same instance
        /// without touching the container again.
        /// </summary>
        private Audit.Core.AuditDataProvider? _auditDataProvider;
        private string? _connectionString;

        public AuditLogDataProviderFactoryProvider(IAuditLogServiceProvider auditLogServiceProvider)
        {
            _auditLogServiceProvider = auditLogServiceProvider;
        }
        
        public AuditDataProvider DataProviderFactory()
        {
            if (_auditDataProvider != null)
            {
                return _auditDataProvider;
            }

            // Initialized becomes true only once a real service provider has been assigned, so the
            // default container built in AuditLogServiceProvider's constructor is never used here.
            if (!_auditLogServiceProvider.Initialized)
            {
                throw new InvalidOperationException("_auditLogServiceProvider is not initialized.");
            }

            var connectionStringBuilder = _auditLogServiceProvider.ServiceProvider
                .GetRequiredService<IConnectionStringBuilder>();
            var connectionStringParametersProvider = _auditLogServiceProvider.ServiceProvider
                .GetRequiredService<IConnectionStringParametersProvider>();

            _connectionString = connectionStringBuilder.BuildConnectionString(
                connectionStringParametersProvider.ConnectionStringParameters,
                "Default",
                true);

            // The null-forgiving operator does not guard anything, so null parameters would fail
            // here with a NullReferenceException.
            switch (connectionStringParametersProvider.ConnectionStringParameters!.EfCoreProvider)
            {
                case EfCoreProvider.Npgsql: 

                    // On PostgreSQL the whole serialized event goes into the Data column as JSON.
                    // The other columns read custom fields by name, and these names match the
                    // properties of the object that AuditLogService passes to AuditScope.Log.
                    _auditDataProvider =
                        new PostgreSqlDataProvider(config => config.ConnectionString(_connectionString)
                            .Schema("public")
                            .TableName("AuditLogs")
                            .IdColumnName("Id")
                            .DataColumn("Data", DataType.JSON)
                            .CustomColumn("EventType", ev => ev.EventType)
                            .CustomColumn("AspNetUsers_Id", ev => ev.CustomFields["AspNetUsers_Id"])
                            .CustomColumn("CorrelationID", ev => ev.CustomFields["CorrelationID"])
                            .CustomColumn("CallerMethod", ev => ev.CustomFields["CallerMethod"])
                            .CustomColumn("InsertedDate", ev => ev.CustomFields["InsertedDate"])
                            .CustomColumn("Message", ev => ev.CustomFields["Message"])
                            );
                    break;
                
                case EfCoreProvider.SqlServer: 
                    
                    // On SQL Server, Data is a custom column taken from the "Data" custom field,
                    // which is the payload JSON serialized by AuditLogService, not the whole
                    // serialized event as in the PostgreSQL branch.
                    _auditDataProvider = new SqlDataProvider(config =>config.ConnectionString(_connectionString)
                        .Schema("dbo")
                        .TableName("AuditLogs")
                        .IdColumnName("Id")
                        .CustomColumn("EventType", ev => ev.EventType)
                        .CustomColumn("AspNetUsers_Id", ev => ev.CustomFields["AspNetUsers_Id"])
                        .CustomColumn("Data", ev => ev.CustomFields["Data"])  
                        .CustomColumn("CorrelationID", ev => ev.CustomFields["CorrelationID"])
                        .CustomColumn("CallerMethod", ev => ev.CustomFields["CallerMethod"])
                        .CustomColumn("InsertedDate", ev => ev.CustomFields["InsertedDate"])
                        .CustomColumn("Message", ev => ev.CustomFields["Message"])
                        );
                    break;
                
                // Any provider value other than Npgsql or SqlServer fails here, and nothing is
                // cached, so the next call tries again.
                default:
                    
                    throw new InvalidOperationException("Unknown EfCoreProvider: " +
                                                        connectionStringParametersProvider.ConnectionStringParameters
                                                            .EfCoreProvider);
            }

            return _auditDataProvider;
        }
    }
}
