/*
 * Lists users with SignalR connections, each string key paired with an int.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace AppFrm.Core.User;

public interface IOnlineUsersProvider
{
    IReadOnlyCollection<KeyValuePair<string, int>> UsersWithSignalRConnections { get; }
}
