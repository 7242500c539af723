// Stand-in, shared by the stand-ins of Audit.NET.PostgreSql and Audit.NET.SqlServer (not served
// here): the table settings that the callers give and the insert of one row a logged event.
using System.Data.Common;
using Audit.Core;

namespace Audit.Stubs;

public abstract class TableConfigurator<TConfigurator> where TConfigurator : TableConfigurator<TConfigurator>
{
    internal string ConnectionStringValue { get; private set; }
    internal string SchemaValue { get; private set; }
    internal string TableNameValue { get; private set; }
    internal string IdColumnNameValue { get; private set; }

    /// <summary>
    /// Name, value and the SQL type that the value is cast to (null: none), in the caller's order.
    /// </summary>
    internal List<(string Name, Func<AuditEvent, object> Value, string CastTo)> Columns { get; } = new();

    public TConfigurator ConnectionString(string connectionString) => Set(() => ConnectionStringValue = connectionString);

    public TConfigurator Schema(string schema) => Set(() => SchemaValue = schema);

    public TConfigurator TableName(string tableName) => Set(() => TableNameValue = tableName);

    public TConfigurator IdColumnName(string idColumnName) => Set(() => IdColumnNameValue = idColumnName);

    public TConfigurator CustomColumn(string name, Func<AuditEvent, object> value) => Set(() => Columns.Add((name, value, null)));

    protected TConfigurator Set(Action set)
    {
        set();
        return (TConfigurator)this;
    }
}

public abstract class TableDataProvider<TConfigurator> : AuditDataProvider
    where TConfigurator : TableConfigurator<TConfigurator>, new()
{
    private readonly TConfigurator _configurator = new();

    protected TableDataProvider(Action<TConfigurator> config) => config(_configurator);

    protected abstract DbConnection CreateConnection(string connectionString);

    /// <summary>
    /// Builds the INSERT that returns the new row's id, from the quoted table, columns and values.
    /// </summary>
    protected abstract string BuildInsert(string table, string columns, string values, string idColumn);

    protected abstract string Quote(string identifier);

    /// <summary>
    /// Inserts one row: each column gets its value as a parameter (null as DBNull). Returns the id.
    /// </summary>
    public override object InsertEvent(AuditEvent auditEvent)
    {
        using var connection = CreateConnection(_configurator.ConnectionStringValue);
        connection.Open();
        using var command = connection.CreateCommand();
        var values = new List<string>();
        foreach (var (name, value, castTo) in _configurator.Columns)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@p" + values.Count;
            parameter.Value = value(auditEvent) ?? DBNull.Value;
            command.Parameters.Add(parameter);
            values.Add(castTo == null ? parameter.ParameterName : $"CAST({parameter.ParameterName} AS {castTo})");
        }

        var table = _configurator.SchemaValue == null
            ? Quote(_configurator.TableNameValue)
            : Quote(_configurator.SchemaValue) + "." + Quote(_configurator.TableNameValue);
        command.CommandText = BuildInsert(table, string.Join(", ", _configurator.Columns.Select(c => Quote(c.Name))),
            string.Join(", ", values), Quote(_configurator.IdColumnNameValue));
        return command.ExecuteScalar();
    }
}
