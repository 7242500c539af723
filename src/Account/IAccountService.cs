/*
 * Looks up a user's friendly name by id and lists all users.
 */
namespace AppFrm.Core.Account;

public interface IAccountService
{
    Task<string> GetFriednlyNameByIdAsync(string userId);
    Task<List<UserDto>> GetAllUsers();
}
