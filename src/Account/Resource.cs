/*
 * Identifies one resource by its id and name.
 */
namespace AppFrm.Core.Account;

public class Resource
{
    public string Id { get; set; }

    public string Name { get; set; }
}
