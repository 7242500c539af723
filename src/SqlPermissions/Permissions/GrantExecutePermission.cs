/*
 * Grants EXECUTE on one object. BuildScript replaces each {databaseName} placeholder in the object
 * script, which must not be null, and emits GRANT EXECUTE ON that object TO the bracketed, escaped
 * user name.
 */
namespace AppFrm.Core.SqlPermissions.Permissions;

using System;

public class GrantExecutePermission : ModuleSqlPermissionBase
{
    private static string PERMISSION_NAME = "EXECUTE";

    public GrantExecutePermission(string dbUserTye, string objectName, string objectScriptValue, string permissionClass)
        : base(dbUserTye, objectName, objectScriptValue, PERMISSION_NAME, permissionClass, "GRANT") { }

    public override string BuildScript(string databaseName, string userName)
    {
        var replacedObjectScript = ObjectScriptValue.Replace("{databaseName}", databaseName);
        return $"GRANT EXECUTE ON {replacedObjectScript} TO [{EscapeIdentifier(userName)}]";
    }
}
