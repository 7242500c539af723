/*
 * Lists a module's SQL permissions needed before and after migration.
 */
using System.Collections.Generic;

namespace AppFrm.Core.SqlPermissions;

public interface IModuleSqlPermissionProvider
{
    List<IModuleSqlPermission> BeforeMigrationPermissions { get; }

    List<IModuleSqlPermission> AfterMigrationPermissions { get; }
}
