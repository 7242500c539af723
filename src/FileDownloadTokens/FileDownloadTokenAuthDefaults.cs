/*
 * Names for the file download token authentication scheme, its "FDT" query string key, and its
 * claims issuer.
 */
namespace AppFrm.Core.FileDownloadTokens;

public static class FileDownloadTokenAuthDefaults
{
    public const string SchemeName = "FileDownloadToken";
    public const string QueryStringKey = "FDT";
    public const string ClaimsIssuer = "FileDownloadToken-Issuer";
}
