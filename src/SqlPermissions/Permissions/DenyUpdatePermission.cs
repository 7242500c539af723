/*
 * Denies UPDATE on one object. BuildScript replaces each {databaseName} placeholder in the object
 * script, which must not be null, and emits DENY UPDATE ON that object TO the bracketed, escaped
 * user name.
 */
namespace AppFrm.Core.SqlPermissions.Permissions;

using System;

public class DenyUpdatePermission : ModuleSqlPermissionBase
{
    private static string PERMISSION_NAME = "UPDATE";

    private static string PERMISSION_STATE = "DENY";

    public DenyUpdatePermission(string dbUserTye, string objectName, string objectScriptValue, string permissionClass) 
        : base(dbUserTye, objectName, objectScriptValue, PERMISSION_NAME, permissionClass, PERMISSION_STATE) { }
    public override string BuildScript(string databaseName, string userName)
    {
        var replacedObjectScript = ObjectScriptValue.Replace("{databaseName}", databaseName);
        return $"DENY UPDATE ON {replacedObjectScript} TO [{EscapeIdentifier(userName)}]";
    }
}
