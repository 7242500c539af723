using AppFrm.Core.SqlPermissions;
using AppFrm.Core.SqlPermissions.Permissions;
using System.Collections.Generic;

namespace AppFrm.Core.Module
{
    public class CoreModuleSqlPermissionProvider : IModuleSqlPermissionProvider
    {
        /// <summary>
        /// The "{databaseName}" placeholder is expected to be replaced with the real database name
        /// before these grants run. Default gets data read and write only, DbMigrator also gets
        /// schema rights, and SecretOwnerSqlUser is limited to the single Secrets table.
        /// </summary>
        public List<IModuleSqlPermission> BeforeMigrationPermissions => new List<IModuleSqlPermission>
        {
            new GrantSelectPermission("Default", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantInsertPermission("Default", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantUpdatePermission("Default", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantDeletePermission("Default", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            
            new GrantSelectPermission("DbMigrator", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantInsertPermission("DbMigrator", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantUpdatePermission("DbMigrator", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantDeletePermission("DbMigrator", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantExecutePermission("DbMigrator", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantReferencesPermission("DbMigrator", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantViewDefinitionPermission("DbMigrator", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            new GrantAlterOnPermission("DbMigrator", null, resourceName : "DATABASE::[{databaseName}]", scopeName : "DATABASE"),
            
            new GrantCreatePermission("DbMigrator", null, resourceName : "DEFAULT",permissionName: "CREATE DEFAULT", scopeName : "DATABASE"),
            new GrantCreatePermission("DbMigrator", null, resourceName : "TABLE",permissionName: "CREATE TABLE" , scopeName : "DATABASE"),
                       
            new GrantSelectPermission("SecretOwnerSqlUser", "Secrets", resourceName: "OBJECT::[SecretOwner].[Secrets]", scopeName: "OBJECT_OR_COLUMN"),
            new GrantInsertPermission("SecretOwnerSqlUser", "Secrets", resourceName: "OBJECT::[SecretOwner].[Secrets]", scopeName: "OBJECT_OR_COLUMN"),
            new GrantUpdatePermission("SecretOwnerSqlUser", "Secrets", resourceName: "OBJECT::[SecretOwner].[Secrets]", scopeName: "OBJECT_OR_COLUMN"),
            new GrantDeletePermission("SecretOwnerSqlUser", "Secrets", resourceName: "OBJECT::[SecretOwner].[Secrets]", scopeName: "OBJECT_OR_COLUMN"),
        };
        /// <summary>
        /// Each access returns a new list, so callers may change it without affecting later reads.
        /// </summary>
        public List<IModuleSqlPermission> AfterMigrationPermissions => new List<IModuleSqlPermission>
        {

        };
    }
}
