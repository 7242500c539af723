/*
 * One existing permission row that IsPermissionSet compares against; its UserType takes no part in
 * that match.
 */
namespace AppFrm.Core.SqlPermissions;

public class SqlPermissionRecord
{
    public string UserName { get; set; }

    public string UserType { get; set; }

    public string PermissionName { get; set; }

    public string PermissionState { get; set; }

    public string Class { get; set; }

    public string ObjectName { get; set; }
}
