/*
 * Outcome of GetUserByToken: whether the token exists, whether it is usable, and whose it is.
 */
namespace AppFrm.Core.FileDownloadTokens;

public class FileDownloadTokenGetUserResult
{
    public bool IsFound { get; set; }
    public bool IsValid { get; set; }
    public string? UserId { get; set; }
}
