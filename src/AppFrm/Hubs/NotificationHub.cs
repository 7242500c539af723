namespace AppFrm.Hubs;

using Microsoft.AspNetCore.SignalR;

/// <summary>
/// The hub that the clients connect to; the server sends through ISignalR, so it needs no methods.
/// </summary>
public class NotificationHub : Hub
{
    public const string Path = "/hubs/notifications";
}
