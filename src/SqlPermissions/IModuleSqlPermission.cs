/*
 * One SQL permission a module needs for a database user type: the object, permission name, class
 * and state. It can check whether the permission is already present among a user's existing
 * permission records, and can build a script for a given database and user.
 */
using System.Collections.Generic;

namespace AppFrm.Core.SqlPermissions;

public interface IModuleSqlPermission
{
    string DbUserType { get; }

    string ObjectName { get; }

    string ObjectScriptValue { get; }

    string PermissionName { get; }

    string PermissionClass { get; }

    string PermissionState { get; }

    bool IsPermissionSet(List<SqlPermissionRecord> permissions, string userName);

    string BuildScript(string databaseName, string userName);
}
