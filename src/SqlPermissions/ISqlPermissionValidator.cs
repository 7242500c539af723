/*
 * Finds the required SQL permissions that are missing before or after migration and returns them
 * as strings, optionally checking as the database creator. It can also write that list to a file,
 * or grant the permissions before or after migration.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppFrm.Core.SqlPermissions;

public interface ISqlPermissionValidator
{
    Task<List<string>> ValidatePermissionsBeforeMigration(bool validateByDbCreator = false);

    Task<List<string>> ValidatePermissionsAfterMigration(bool validateByDbCreator = false);

    Task WriteMissingPermissionsToFile(string fileName, List<string> missingPermissions);

    Task GrantPermissionsBeforeMigration(bool validateByDbCreator = false);

    Task GrantPermissionsAfterMigration(bool validateByDbCreator = false);
}
