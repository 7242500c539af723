/*
 * Creates Guid file download tokens for a user, validates a token against its usage and
 * parameters, and finds the user a token belongs to.
 */
using System;
using System.Threading.Tasks;

namespace AppFrm.Core.FileDownloadTokens;

public interface IFileDownloadTokenService
{
    Task<Guid> CreateToken(string usedBy, string tokenParameters, string userId);

    Task<FileDownloadTokenValidateResult> ValidateToken(Guid Id, string usedBy, string tokenParameters);

    Task<FileDownloadTokenGetUserResult> GetUserByToken(Guid Id);
}
