/*
 * Shared name of the roles scope.
 */
namespace AppFrm.Helpers;

public static class ScopeConstants
{
    public const string Roles = "roles";
}
