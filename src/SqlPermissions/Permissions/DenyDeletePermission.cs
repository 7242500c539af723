/*
 * Denies DELETE on one object. BuildScript replaces each {databaseName} placeholder in the object
 * script, which must not be null, and emits DENY DELETE ON that object TO the bracketed, escaped
 * user name.
 */
namespace AppFrm.Core.SqlPermissions.Permissions;

using System;

public class DenyDeletePermission : ModuleSqlPermissionBase
{
    private static string PERMISSION_NAME = "DELETE";

    private static string PERMISSION_STATE = "DENY";

    public DenyDeletePermission(string dbUserTye, string objectName, string objectScriptValue, string permissionClass) 
        : base(dbUserTye, objectName, objectScriptValue, PERMISSION_NAME, permissionClass, PERMISSION_STATE) { }
    public override string BuildScript(string databaseName, string userName)
    {
        var replacedObjectScript = ObjectScriptValue.Replace("{databaseName}", databaseName);
        return $"DENY DELETE ON {replacedObjectScript} TO [{EscapeIdentifier(userName)}]";
    }
}
