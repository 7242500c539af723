/*
 * Exposes the current user's principal and that user's id.
 */
using System.Security.Claims;

namespace AppFrm.Core.User;

public interface ICurrentUserProvider
{
    public string UserId { get; }
    public ClaimsPrincipal User { get; }
}
