/*
 * Pairs a user's id with the user's name.
 */
namespace AppFrm.Core.Account;

public class UserDto
{
    public string UserId { get; set; }

    public string UserName { get; set; }
}
