/*
 * Connection string builder whose stored passwords are protected values. The base class calls
 * GetPassword while building a string, and this override unprotects the value through the data
 * protection service, using the user type as the second argument.
 */
using AppFrm.Core.Security;

namespace AppFrm.Core.EntityFramework;

public class ProtectedPasswordConnectionStringBuilder : UnprotectedPasswordConnectionStringBuilder
{
    private readonly IAppFrmDataProtectionService _appFrmDataProtectionService;

    public ProtectedPasswordConnectionStringBuilder(IAppFrmDataProtectionService appFrmDataProtectionService)
    {
        _appFrmDataProtectionService = appFrmDataProtectionService;
    }

    public override string GetPassword(string userType, string originalPassword)
    {
        // A failed unprotect raises PasswordDecryptionException naming the user type, so no
        // connection string is produced with a bad password.
        if (!_appFrmDataProtectionService.TryUnprotect(originalPassword, userType, out var decryptedPassword))
        {
            throw new PasswordDecryptionException("A jelszó dekódolása nem sikerült a userType=" + userType + " felhasználónak.");
        }

        return decryptedPassword;
    }

    public override string ProtectPassword(string userType, string password)
    {
        return _appFrmDataProtectionService.Protect(password, userType);
    }
}
