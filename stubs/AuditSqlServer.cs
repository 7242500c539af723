// Stand-in for the Audit.NET.SqlServer package (not served here): the members that
// AuditLogDataProviderFactoryProvider calls, inserting through Microsoft.Data.SqlClient.
using System.Data.Common;
using Audit.SqlServer.Configuration;
using Audit.Stubs;
using Microsoft.Data.SqlClient;

namespace Audit.SqlServer.Configuration
{
    public class SqlServerProviderConfigurator : TableConfigurator<SqlServerProviderConfigurator>
    {
    }
}

namespace Audit.SqlServer.Providers
{
    public class SqlDataProvider : TableDataProvider<SqlServerProviderConfigurator>
    {
        public SqlDataProvider(Action<SqlServerProviderConfigurator> config) : base(config)
        {
        }

        protected override DbConnection CreateConnection(string connectionString) => new SqlConnection(connectionString);

        protected override string BuildInsert(string table, string columns, string values, string idColumn) =>
            $"INSERT INTO {table} ({columns}) OUTPUT INSERTED.{idColumn} VALUES ({values})";

        protected override string Quote(string identifier) => "[" + identifier.Replace("]", "]]") + "]";
    }
}
