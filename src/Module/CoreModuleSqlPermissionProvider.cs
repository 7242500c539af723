/*
 * Declares the SQL permissions the core module wants granted, split into one list for before a
 * migration and one for after. Each property getter builds a new list on every read, so a caller
 * that changes the list it gets does not change what later reads return.
 */
using AppFrm.Core.SqlPermissions;
using AppFrm.Core.SqlPermissions.Permissions;
using System.Collections.Generic;

namespace AppFrm.Core.Module
{
    public class CoreModuleSqlPermissionProvider : IModuleSqlPermissionProvider
    {
        /// <summary>
        /// Database-scope grants give Default plain read and write. DbMigrator gets those plus
        /// execute, references, view definition and alter, and the create grants, where the object
        /// value names the kind of object and permissionName holds the full permission wording.
        /// SecretOwnerSqlUser is limited to read and write on the single Secrets object. The
        /// {databaseName} text is a literal placeholder, not C# interpolation, since the strings
        /// carry no $ prefix, so it reaches the permission objects unchanged.
        /// </summary>
        public List<IModuleSqlPermission> BeforeMigrationPermissions => new List<IModuleSqlPermission>
        {
            new GrantSelectPermission("Default", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantInsertPermission("Default", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantUpdatePermission("Default", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantDeletePermission("Default", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            
            new GrantSelectPermission("DbMigrator", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantInsertPermission("DbMigrator", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantUpdatePermission("DbMigrator", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantDeletePermission("DbMigrator", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantExecutePermission("DbMigrator", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantReferencesPermission("DbMigrator", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantViewDefinitionPermission("DbMigrator", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            new GrantAlterOnPermission("DbMigrator", null, objectScriptValue: "DATABASE::[{databaseName}]", permissionClass: "DATABASE"),
            
            new GrantCreatePermission("DbMigrator", null, objectScriptValue: "DEFAULT",permissionName: "CREATE DEFAULT", permissionClass: "DATABASE"),
            new GrantCreatePermission("DbMigrator", null, objectScriptValue: "TABLE",permissionName: "CREATE TABLE" , permissionClass: "DATABASE"),
                       
            new GrantSelectPermission("SecretOwnerSqlUser", "Secrets", objectScriptValue: "OBJECT::[SecretOwner].[Secrets]", permissionClass: "OBJECT_OR_COLUMN"),
            new GrantInsertPermission("SecretOwnerSqlUser", "Secrets", objectScriptValue: "OBJECT::[SecretOwner].[Secrets]", permissionClass: "OBJECT_OR_COLUMN"),
            new GrantUpdatePermission("SecretOwnerSqlUser", "Secrets", objectScriptValue: "OBJECT::[SecretOwner].[Secrets]", permissionClass: "OBJECT_OR_COLUMN"),
            new GrantDeletePermission("SecretOwnerSqlUser", "Secrets", objectScriptValue: "OBJECT::[SecretOwner].[Secrets]", permissionClass: "OBJECT_OR_COLUMN"),
        };
        /// <summary>
        /// Nothing is granted after migration, so readers of this property always get an empty
        /// list.
        /// </summary>
        public List<IModuleSqlPermission> AfterMigrationPermissions => new List<IModuleSqlPermission>
        {

        };
    }
}
