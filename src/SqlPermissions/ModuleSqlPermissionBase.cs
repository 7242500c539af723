/*
 * Base for one database permission a module needs. It stores the user type, object, permission
 * name, class and state. It reports whether a list of existing permission records already holds a
 * match, and leaves the SQL statement to subclasses.
 */
namespace AppFrm.Core.SqlPermissions;

using System.Collections.Generic;
using System.Linq;

public abstract class ModuleSqlPermissionBase : IModuleSqlPermission
{
    public string DbUserType { get; set; }

    /// <inheritdoc>
    public string ObjectName { get; }

    /// <inheritdoc>
    public string ObjectScriptValue { get; }

    /// <inheritdoc>
    public string PermissionName { get; }

    /// <inheritdoc>
    public string PermissionClass { get; }
    
    /// <inheritdoc>

    public string PermissionState { get; }

    public ModuleSqlPermissionBase(string dbUserTye, string objectName, string objectScriptValue, string permissionName, string permissionClass, string permissionState = "GRANT")
    {
        DbUserType = dbUserTye;
        ObjectName = objectName;
        ObjectScriptValue = objectScriptValue;
        PermissionName = permissionName;
        PermissionClass = permissionClass;
        PermissionState = permissionState;
    }

    /// <summary>
    /// A match needs equal name, user, class, object and state, compared case-sensitively; an empty
    /// list gives false.
    /// </summary>
    public bool IsPermissionSet(List<SqlPermissionRecord> permissions, string userName) =>
        permissions.Any(p => p.PermissionName == PermissionName
            && p.UserName == userName
            && p.Class == PermissionClass
            && p.ObjectName == ObjectName
            && p.PermissionState == PermissionState);

    public abstract string BuildScript(string databaseName, string userName);

    /// <summary>
    /// Doubles each ] so the name can sit inside brackets: a]b becomes a]]b. Null stays null.
    /// </summary>
    protected static string EscapeIdentifier(string identifier) => identifier?.Replace("]", "]]");
}
