/*
 * Invokes a named client method with arguments, either for one user id or for all users; each call
 * can be cancelled through a token.
 */
using System.Threading;

namespace AppFrm.Core.Abstractions;

public interface ISignalR
{
    Task SendToUserAsync(string userId, string method, CancellationToken cancellationToken = default, params object[] arguments);

    Task SendToAllUsersAsync(string method, CancellationToken cancellationToken = default, params object[] arguments);
}
