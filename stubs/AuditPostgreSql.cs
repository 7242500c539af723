// Stand-in for the Audit.NET.PostgreSql package (not served here): the members that
// AuditLogDataProviderFactoryProvider calls, inserting through Npgsql.
using System.Data.Common;
using Audit.Core;
using Audit.PostgreSql.Configuration;
using Audit.Stubs;
using Npgsql;

namespace Audit.PostgreSql.Configuration
{
    public enum DataType
    {
        JSON
    }

    public class PostgreSqlProviderConfigurator : TableConfigurator<PostgreSqlProviderConfigurator>
    {
        /// <summary>
        /// The column that gets the whole event as JSON.
        /// </summary>
        public PostgreSqlProviderConfigurator DataColumn(string name, DataType dataType) =>
            Set(() => Columns.Add((name, ev => ev.ToJson(), dataType.ToString().ToLowerInvariant())));
    }
}

namespace Audit.PostgreSql.Providers
{
    public class PostgreSqlDataProvider : TableDataProvider<PostgreSqlProviderConfigurator>
    {
        public PostgreSqlDataProvider(Action<PostgreSqlProviderConfigurator> config) : base(config)
        {
        }

        protected override DbConnection CreateConnection(string connectionString) => new NpgsqlConnection(connectionString);

        protected override string BuildInsert(string table, string columns, string values, string idColumn) =>
            $"INSERT INTO {table} ({columns}) VALUES ({values}) RETURNING {idColumn}";

        protected override string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";
    }
}
