/*
 * A user type mapped to false is skipped during validation; absent or null entries are still
 * checked.
 */
namespace AppFrm.Core.Module;

public class SqlPermissionValidatorOptions
{
    public Dictionary<string, bool?> UsersToValidate { get; set; } = new();
}
