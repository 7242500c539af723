/*
 * Shared string keys for full-name and configuration properties.
 */
namespace AppFrm.Helpers;

public static class PropertyConstants
{
    public const string FullName = "fullname";
    public const string Configuration = "configuration";
}
