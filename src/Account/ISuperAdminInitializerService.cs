/*
 * Creates the super administrator from a password, reports whether that is done, and validates
 * passwords.
 */
namespace AppFrm.Core.Account;

public interface ISuperAdminInitializerService
{
    Task InitializeSuperAdminAsync(string password);

    bool IsSuperAdminInitialized();

    Task<(bool, string[])> ValidatePasswordAsync(string password);
}
