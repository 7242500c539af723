/*
 * Holds named connection parameter sets, the default set's name, and a migration command timeout
 * in seconds that defaults to 180.
 */
using System.Collections.Generic;

namespace AppFrm.Core.EntityFramework;

public class DatabaseOptions
{
    public string DefaultConnectionStringName { get; set; }

    public List<ConnectionStringParameters> ConnectionStrings { get; set; }

    public int MigrationCommandTimeoutInSecs { get; set; } = 180;
}
