/*
 * Names a kind of resource, its displayed name, and the resources of that kind.
 */
namespace AppFrm.Core.Account;

public class ResourceType
{
    public string Name { get; set; }

    public string DisplayedName { get; set; }

    public List<Resource> Resources { get; set; }
}
