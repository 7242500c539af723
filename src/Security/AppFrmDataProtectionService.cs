/*
 * Wraps ASP.NET Core data protection so each string is protected under a two-level purpose chain:
 * the configured TopLevelPurpose, then the caller's purpose. Text protected with one pair of
 * purposes unprotects only with the same pair.
 */
namespace AppFrm.Core.Security;

using System;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;

internal class AppFrmDataProtectionService : IAppFrmDataProtectionService
{
    readonly IDataProtectionProvider _dataProtectionProvider;
    readonly IOptions<AppFrmDataProtectionServiceOptions> _options;

    public AppFrmDataProtectionService(IDataProtectionProvider dataProtectionProvider, IOptions<AppFrmDataProtectionServiceOptions> options)
    {
        _dataProtectionProvider = dataProtectionProvider;
        _options = options;
    }

    public string Protect(string unprotectedText, string purpose) => GetSubProtector(purpose).Protect(unprotectedText);

    /// <summary>
    /// Any exception from Unprotect, such as a wrong purpose or an altered payload, is logged and
    /// becomes false with a null output.
    /// </summary>
    public bool TryUnprotect(string protectedText, string purpose, out string unprotectedText)
    {
        var subProtector = GetSubProtector(purpose);
        try
        {
            unprotectedText = subProtector.Unprotect(protectedText);
            return true;
        }
        catch (System.Exception ex)
        {
            Serilog.Log.Error(ex, $"{nameof(AppFrmDataProtectionService)}.{nameof(TryUnprotect)}: {ex.Message}");
            unprotectedText = default;
            return false;
        }
    }

    /// <summary>
    /// The chain is rebuilt on each call from the current options value.
    /// </summary>
    private IDataProtector GetSubProtector(string purpose) => _dataProtectionProvider.CreateProtector(_options.Value.TopLevelPurpose).CreateProtector(purpose);
}
