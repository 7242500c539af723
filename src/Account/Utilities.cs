/*
 * Reads the user id from the principal's first "sub" claim, trimmed, or null if that claim is
 * absent.
 */
using AppFrm.Helpers;
using System.Security.Claims;

namespace AppFrm.Core.Account;

public static class Utilities
{
    public static string GetUserId(ClaimsPrincipal user)
    {
        return user.FindFirst(ClaimConstants.Subject)?.Value?.Trim();
    }
}
