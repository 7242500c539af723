/*
 * Describes a module's permissions and the permissions a super administrator gets by default.
 */
namespace AppFrm.Core.Account;

public interface IModuleAuthorizationPermissionProvider
{
    Task<ModulePermissions> GetModulePermissions();
    List<string> DefaultSuperAdministratorPermissions { get; }
}
