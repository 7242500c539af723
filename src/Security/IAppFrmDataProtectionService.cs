/*
 * Protects text under a purpose string, and tries to unprotect it for that purpose, returning
 * false on failure.
 */
namespace AppFrm.Core.Security;

public interface IAppFrmDataProtectionService
{
    bool TryUnprotect(string protectedText, string purpose, out string unprotectedText);

    string Protect(string unprotectedText, string purpose);
}
