/*
 * Holds an SQL user name together with its password.
 */
namespace AppFrm.Core.Entities;

public class SecretOwnerSecret
{
    public string SqlUserName { get; set; }
    public string Password { get; set; }
}
