/*
 * Pair of fields matching CreateToken's usedBy and tokenParameters arguments.
 */
namespace AppFrm.Core.FileDownloadTokens;

public class GetTokenCommand
{
    public string UsedBy { get; set; }
    public string? TokenParameters { get; set; }
}
