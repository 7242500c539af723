/*
 * Token kinds, numbered from 1: refresh, access and identity tokens.
 */
namespace AppFrm.Core.Security.Authentication;

public enum TokenTypeEnum
{
    RefreshToken = 1,
    AccessToken,
    IdentityToken
}
