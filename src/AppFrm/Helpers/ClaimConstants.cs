/*
 * Claim type names for the user id subject and for permission claims.
 */
namespace AppFrm.Helpers;

public static class ClaimConstants
{
    public const string Subject = "sub";
    public const string Permission = "permission";
}
