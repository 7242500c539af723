/*
 * Marks a user id as online, or removes it.
 */
using System.Collections.Concurrent;

namespace AppFrm.Core.User;

public interface IOnlineUsersRepository
{
    void AddUser(string userId);

    void RemoveUser(string userId);
}
