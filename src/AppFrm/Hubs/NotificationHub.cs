namespace AppFrm.Hubs;

using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using AppFrm.Core.Helpers;
using AppFrm.Core.User;

/// <summary>
/// The hub that the clients connect to: it counts each signed-in user's connections and hands a
/// client's request to the processor of its topic; the server sends through ISignalR.
/// </summary>
public class NotificationHub : Hub
{
    public const string Path = "/hubs/notifications";

    private readonly IOnlineUsersRepository _onlineUsersRepository;
    private readonly SignalRProcessorFactory _signalRProcessorFactory;

    public NotificationHub(IOnlineUsersRepository onlineUsersRepository, SignalRProcessorFactory signalRProcessorFactory)
    {
        _onlineUsersRepository = onlineUsersRepository;
        _signalRProcessorFactory = signalRProcessorFactory;
    }

    /// <summary>
    /// A connection without a user is not counted.
    /// </summary>
    public override Task OnConnectedAsync()
    {
        if (Context.UserIdentifier != null)
        {
            _onlineUsersRepository.AddUser(Context.UserIdentifier);
        }

        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        if (Context.UserIdentifier != null)
        {
            _onlineUsersRepository.RemoveUser(Context.UserIdentifier);
        }

        return base.OnDisconnectedAsync(exception);
    }

    /// <summary>
    /// Returns the response of the topic's processor to the caller.
    /// </summary>
    public Task<object> Process(string topic, object request) =>
        (_signalRProcessorFactory.GetSignalRProcessor(topic) ?? throw new HubException($"No SignalR processor for the topic '{topic}'."))
            .ProcessAsync(request);
}
