/*
 * Represents one grantable permission. Its claim value is the policy name with the "Permission:"
 * prefix removed, and ToString returns that claim value, so a permission prints as its claim.
 */
namespace AppFrm.Core.Account;

public class Permission
{
    public override string ToString()
    {
        return ClaimValue;
    }

    public const string PERMISSION_POLICY_PREFIX = "Permission:";

    /// <summary>
    /// Overload for permissions not bound to a resource type; ResourceTypeName stays null.
    /// </summary>
    public static Permission FromPolicyName(string policyName, string displayedName, string description) => FromPolicyName(policyName, displayedName, description, null);

    public static Permission FromPolicyName(string policyName, string displayedName, string description, string resourceTypeName)
    {
        // The prefix check ignores case and may match anywhere in the name; a name without it
        // throws ArgumentException.
        if (!policyName.Contains(PERMISSION_POLICY_PREFIX, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException($"{nameof(policyName)} does not contain 'Permission:' policy prefix.");
        }

        return new Permission
        {
            DisplayedName = displayedName,
            Description = description,
            ClaimValue = policyName.Substring(PERMISSION_POLICY_PREFIX.Length),
            ResourceTypeName = resourceTypeName
        };
    }

    public string DisplayedName { get; set; }

    public string ClaimValue { get; set; }

    public string Description { get; set; }

    public string ResourceTypeName { get; set; }
}
