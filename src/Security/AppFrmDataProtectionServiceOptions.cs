/*
 * Holds the purpose that AppFrmDataProtectionService puts before every caller-given purpose.
 */
namespace AppFrm.Core.Security;


public class AppFrmDataProtectionServiceOptions
{
    public string TopLevelPurpose { get; set; }
}
