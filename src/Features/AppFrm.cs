/*
 * Holds the feature flag key string as a constant.
 */
namespace Features;

public class AppFrm
{
    public const string FeatureFlag = "AppFrm.FeatureFlag";
}
