/*
 * Holds one setting: whether deleting users is allowed.
 */
namespace AppFrm.Core.User
{
    public class UserManagementOptions
    {
        public bool IsUserDeletionAllowed{ get; set; }
    }
}
