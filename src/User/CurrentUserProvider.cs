using System.Security.Claims;
using AppFrm.Core.Account;
using Microsoft.AspNetCore.Http;

namespace AppFrm.Core.User;

/// <summary>
/// The user of the current HTTP request; both members are null outside a request.
/// </summary>
public class CurrentUserProvider : ICurrentUserProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public CurrentUserProvider(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public ClaimsPrincipal User => _httpContextAccessor.HttpContext?.User;

    public string UserId => User == null ? null : Utilities.GetUserId(User);
}
