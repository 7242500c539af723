/*
 * Exception that CreateToken throws when usedBy is null or empty.
 */
namespace AppFrm.Core.FileDownloadTokens;

[Serializable]
public class FileDownloadTokedValidationException : Exception
{
    public FileDownloadTokedValidationException(string message) : base(message)
    {
    }
}
