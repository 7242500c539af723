namespace AppFrm.Core.User
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using AppFrm.Core;

    /// <summary>
    /// One static dictionary is shared by every instance, so the count is process-wide whatever the
    /// service lifetime.
    /// </summary>
    public class OnlineUsersRepository : IOnlineUsersRepository, IOnlineUsersProvider
    {
        // kulcs a felhasználó id, az érték a SignalR aktív kapcsolatok száma
        private static ConcurrentDictionary<string, int> _usersWithSignalRConnections = new ConcurrentDictionary<string, int>();

        public IReadOnlyCollection<KeyValuePair<string, int>> UsersWithSignalRConnections => _usersWithSignalRConnections;

        /// <summary>
        /// A user's first connection starts at 1; each further connection adds one.
        /// </summary>
        public void AddUser(string userId) =>
            _usersWithSignalRConnections.AddOrUpdate(userId, 1, (id, counter) => counter + 1);

        public void RemoveUser(string userId)
        {
            // Removing an unknown user adds it with 0 and then removes it at once; counts that are
            // already positive drop by one.
            var count = _usersWithSignalRConnections.AddOrUpdate(userId, 0, (id, counter) => counter - 1);

            // Removed only while the count is still 0, so an AddUser landing in between is kept.
            if (count == 0)
            {
                _usersWithSignalRConnections.TryRemove(new KeyValuePair<string, int>(userId, 0));
            }
        }
    }
}
