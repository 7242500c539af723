/*
 * Settings in minutes: the token lifetime and the wait between cleanup passes.
 */
namespace AppFrm.Core.FileDownloadTokens;

public class FileDownloadTokenOptions
{
    public int TokenExpirationInMinutes { get; set; }
    public int CleanupPeriodInMinutes { get; set; }
}
