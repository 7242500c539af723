/*
 * Grants a CREATE right whose target is the object script itself, with no ON. A script of TABLE
 * gives GRANT CREATE TABLE TO [user]. Each {databaseName} placeholder is replaced first.
 */
namespace AppFrm.Core.SqlPermissions.Permissions;

using System;

public class GrantCreatePermission(string dbUserTye, string objectName, string objectScriptValue, string permissionName, string permissionClass) 
    : ModuleSqlPermissionBase(dbUserTye, objectName, objectScriptValue, permissionName, permissionClass, "GRANT")
{
    public override string BuildScript(string databaseName, string userName)
    {
        var replacedObjectScript = ObjectScriptValue.Replace("{databaseName}", databaseName);
        return $"GRANT CREATE {replacedObjectScript} TO [{EscapeIdentifier(userName)}]";
    }
}
