/*
 * Checks SQL permission objects without a database. The first test builds grant scripts from the
 * core module's before-migration permissions for the migrator user. The second shows how a
 * permission decides it is already set from a list of permission records.
 */
using AppFrm.Core.Module;
using AppFrm.Core.SqlPermissions;
using AppFrm.Core.SqlPermissions.Permissions;
using Xunit;

namespace AppFrm.Tests;

public class SqlPermissionTests
{
    [Fact]
    public void CoreBeforeMigrationPermissionsBuildGrantScripts()
    {
        // Only the migrator's permissions are kept, with database AppDb and user migrator filled
        // into each script.
        var scripts = new CoreModuleSqlPermissionProvider().BeforeMigrationPermissions
            .Where(p => p.DbUserType == "DbMigrator")
            .Select(p => (p.PermissionClass, p.BuildScript("AppDb", "migrator")))
            .ToList();

        // All ten migrator permissions are database-level, as the next assertion checks.
        Assert.Equal(10, scripts.Count);
        Assert.All(scripts, s => Assert.Equal("DATABASE", s.PermissionClass));
        Assert.Contains(("DATABASE", "GRANT SELECT ON DATABASE::[AppDb] TO [migrator]"), scripts);
        Assert.Contains(("DATABASE", "GRANT VIEW DEFINITION ON DATABASE::[AppDb] TO [migrator]"), scripts);
        Assert.Contains(("DATABASE", "GRANT CREATE TABLE TO [migrator]"), scripts);
    }

    [Fact]
    public void PermissionIsSetOnlyWhenEveryFieldMatches()
    {
        var permission = new GrantSelectPermission("Default", "Secrets", "OBJECT::[SecretOwner].[Secrets]", "OBJECT_OR_COLUMN");
        var granted = new SqlPermissionRecord { UserName = "app", PermissionName = "SELECT", PermissionState = "GRANT", Class = "OBJECT_OR_COLUMN", ObjectName = "Secrets" };
        var denied = new SqlPermissionRecord { UserName = "app", PermissionName = "SELECT", PermissionState = "DENY", Class = "OBJECT_OR_COLUMN", ObjectName = "Secrets" };

        // A match needs the same user, permission name, state, class and object. The DENY record
        // alone does not count, and neither does another user.
        Assert.True(permission.IsPermissionSet([denied, granted], "app"));
        Assert.False(permission.IsPermissionSet([denied], "app"));
        Assert.False(permission.IsPermissionSet([granted], "other"));
        // The deny counterpart matches only the DENY record.
        Assert.True(new DenySelectPermission("Default", "Secrets", "OBJECT::[SecretOwner].[Secrets]", "OBJECT_OR_COLUMN").IsPermissionSet([denied], "app"));
    }
}
