/*
 * Reads and deletes OpenIddict tokens stored through Entity Framework Core. Listing and per-user
 * removal default to refresh tokens. A single token is removed by its id, and a user's tokens can
 * also be revoked. Every method accepts a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AppFrm.Core.Security.Authentication;

public interface ITokensUnitOfWork
{
    Task<List<OpenIddictEntityFrameworkCoreTokenDto>> GetAllTokens(TokenTypeEnum type = TokenTypeEnum.RefreshToken, CancellationToken cancellationToken = default);

    /// <summary>
    /// Same type filter as GetAllTokens, limited to active tokens.
    /// </summary>
    Task<List<OpenIddictEntityFrameworkCoreTokenDto>> GetAllActiveTokens(TokenTypeEnum type = TokenTypeEnum.RefreshToken, CancellationToken cancellationToken = default);

    Task RemoveUserTokens(string userId, TokenTypeEnum type = TokenTypeEnum.RefreshToken, CancellationToken cancellationToken = default);

    Task RemoveToken(string tokenId, CancellationToken cancellationToken = default);

    Task RevokeUserTokens(string userId, CancellationToken cancellationToken = default);
}
