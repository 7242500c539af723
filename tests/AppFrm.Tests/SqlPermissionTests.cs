using AppFrm.Core.Module;
using Xunit;

namespace AppFrm.Tests;

public class SqlPermissionTests
{
    [Fact]
    public void CoreBeforeMigrationPermissionsBuildGrantScripts()
    {
        var scripts = new CoreModuleSqlPermissionProvider().BeforeMigrationPermissions
            .Where(p => p.DbUserType == "DbMigrator")
            .Select(p => (p.PermissionClass, p.BuildScript("AppDb", "migrator")))
            .ToList();

        Assert.Equal(10, scripts.Count);
        Assert.All(scripts, s => Assert.Equal("DATABASE", s.PermissionClass));
        Assert.Contains(("DATABASE", "GRANT SELECT ON DATABASE::[AppDb] TO [migrator]"), scripts);
        Assert.Contains(("DATABASE", "GRANT VIEW DEFINITION ON DATABASE::[AppDb] TO [migrator]"), scripts);
        Assert.Contains(("DATABASE", "GRANT CREATE TABLE TO [migrator]"), scripts);
    }
}
