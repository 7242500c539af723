namespace AppFrm.Hubs;

using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using AppFrm.Core.Abstractions;

/// <summary>
/// Sends to the clients of the NotificationHub.
/// </summary>
public class HubContextSignalR : ISignalR
{
    private readonly IHubContext<NotificationHub> _hubContext;

    public HubContextSignalR(IHubContext<NotificationHub> hubContext)
    {
        _hubContext = hubContext;
    }

    public Task SendToUserAsync(string userId, string method, CancellationToken cancellationToken = default, params object[] arguments) =>
        _hubContext.Clients.User(userId).SendCoreAsync(method, arguments, cancellationToken);

    public Task SendToAllUsersAsync(string method, CancellationToken cancellationToken = default, params object[] arguments) =>
        _hubContext.Clients.All.SendCoreAsync(method, arguments, cancellationToken);
}
