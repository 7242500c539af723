/*
 * Builds a CREATE USER statement mapping a database user to the login of the same name, both
 * escaped; object and class stay null.
 */
namespace AppFrm.Core.SqlPermissions.Permissions;


public class CreateUserForLogin(string dbUserTye) : ModuleSqlPermissionBase(dbUserTye, null, null, PERMISSION_NAME, null, "GRANT")
{
    private static string PERMISSION_NAME = "CREATE USER FOR LOGIN";

    public override string BuildScript(string databaseName, string userName) => $"CREATE USER [{EscapeIdentifier(userName)}] FOR LOGIN [{EscapeIdentifier(userName)}]";
}
