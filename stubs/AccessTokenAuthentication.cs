// Stand-in for the sign-in service that issues the access tokens (not rebuilt here): the token is
// taken as it is for the user id, so a request signed in as "user-1" carries "Bearer user-1".
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AppFrm.Stubs;

/// <summary>
/// Reads the bearer token of the Authorization header or, for SignalR's WebSockets, of the
/// access_token query parameter, and signs in a principal whose "sub" claim is that token; a
/// request without one stays anonymous.
/// </summary>
public class AccessTokenAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "Bearer";

    public AccessTokenAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : base(options, logger, encoder)
    {
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string authorization = Request.Headers.Authorization;
        var token = authorization != null && authorization.StartsWith(SchemeName + " ", StringComparison.OrdinalIgnoreCase)
            ? authorization.Substring(SchemeName.Length + 1).Trim()
            : Request.Query["access_token"].ToString();
        if (string.IsNullOrWhiteSpace(token))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var identity = new ClaimsIdentity([new Claim("sub", token)], SchemeName);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
    }
}
