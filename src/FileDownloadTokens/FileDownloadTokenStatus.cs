/*
 * States of a file download token: created, used, or invalidated.
 */
namespace AppFrm.Core.FileDownloadTokens;

public enum FileDownloadTokenStatus
{
    Created,
    Used,
    Invalidated
};
