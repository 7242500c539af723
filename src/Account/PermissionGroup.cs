/*
 * Named group of permissions that can contain further groups, so permissions form a tree.
 */
namespace AppFrm.Core.Account;

public class PermissionGroup
{
    public string Name { get; set; }

    public string Description { get; set; }

    public List<PermissionGroup> PermissionGroups { get; set; }

    public List<Permission> Permissions { get; set; }
}
