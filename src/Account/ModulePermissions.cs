/*
 * Describes one module by name, its permission groups and the resource types its permissions
 * target.
 */
namespace AppFrm.Core.Account;

public class ModulePermissions
{
    public string ModuleName { get; set; }

    public List<PermissionGroup> PermissionGroups { get; set; }

    public List<ResourceType> ResourceTypes { get; set; }
}
