/*
 * Issues single-use download tokens and checks them later. CreateToken stores a new token in the
 * Created state, bound to a caller name, a parameter string and a user, and set to expire after
 * the configured lifetime. ValidateToken consumes a token: a matching, unexpired Created token is
 * reported valid and marked Used, while any mismatch or expiry marks it Invalidated, so a second
 * call with the same id fails. GetUserByToken only reads the token and changes no state. Each call
 * opens and disposes its own context.
 */
using AppFrm.BackgroundServices;
using AppFrm.Core.Abstractions;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;

namespace AppFrm.Core.FileDownloadTokens;

public class FileDownloadTokenService : IFileDownloadTokenService
{
    private readonly IDomainSpecificDbContextFactory<ICoreDbContext> _dbContextFactory;
    private readonly IOptionsMonitor<FileDownloadTokenOptions> _options;

    public FileDownloadTokenService(IDomainSpecificDbContextFactory<ICoreDbContext> dbContextFactory, IOptionsMonitor<FileDownloadTokenOptions> options)
    {
        _dbContextFactory = dbContextFactory;
        _options = options;
    }

    public async Task<Guid> CreateToken(string usedBy, string tokenParameters, string userId)
    {
        // Only usedBy is checked. tokenParameters and userId are stored as given, and
        // ValidateToken later compares tokenParameters for exact equality.
        if (String.IsNullOrEmpty(usedBy))
        {
            throw new FileDownloadTokedValidationException("usedBy. is null or whitespace.");
        }

        using ICoreDbContext dbContext = this._dbContextFactory.CreateDbContext("Default");

        Guid token = Guid.NewGuid();
        // With a 30-minute lifetime at 10:00 UTC, ExpiresAt is 10:30 UTC.
        var expiresAt = DateTime.UtcNow.AddMinutes(this._options.CurrentValue.TokenExpirationInMinutes);
        
        FileDownloadToken newToken = new FileDownloadToken
        {
            Id = token,
            Status = FileDownloadTokenStatus.Created,
            UsedBy = usedBy,
            UserId = userId,
            TokenParameters = tokenParameters,
            ExpiresAt = expiresAt
        };

        await dbContext.FileDownloadTokens.AddAsync(newToken);
        // No cancellation token is passed, so the save runs to completion once started.
        await dbContext.SaveChangesAsync();

        return token;
    }

    public async Task<FileDownloadTokenValidateResult> ValidateToken(Guid Id, string usedBy, string tokenParameters)
    {
        using ICoreDbContext dbContext = this._dbContextFactory.CreateDbContext("Default");

        // FindAsync looks up the primary key. The context is new, so this queries the database.
        var token = await dbContext.FileDownloadTokens.FindAsync(Id);
        // An unknown id is reported invalid with no user, and nothing is saved.
        if (token == null)
        {
            return new FileDownloadTokenValidateResult
            {
                IsValid = false,
                UserId = null,
            };
        }

        var isValid = false;
        // A wrong caller or parameter string invalidates even a still-Created token, so a later
        // call with the correct values also fails. The exact ExpiresAt instant still counts as
        // unexpired.
        if (token.UsedBy != usedBy || token.TokenParameters != tokenParameters || DateTime.UtcNow > token.ExpiresAt)
        {
            token.Status = FileDownloadTokenStatus.Invalidated;
        }
        else
        {
            // Validity is read before Status is overwritten; reversing the two lines would report
            // every matching call as invalid. A repeated matching call finds Used and returns
            // false.
            isValid = token.Status == FileDownloadTokenStatus.Created;
            token.Status = FileDownloadTokenStatus.Used;
        }

        await dbContext.SaveChangesAsync();

        // UserId is returned even when IsValid is false, so callers must check IsValid before
        // trusting it.
        return new FileDownloadTokenValidateResult
        {
            IsValid = isValid,
            UserId = token.UserId
        };
    }

    public async Task<FileDownloadTokenGetUserResult> GetUserByToken(Guid Id)
    {
        using ICoreDbContext dbContext = this._dbContextFactory.CreateDbContext("Default");
        var token = await dbContext.FileDownloadTokens.FindAsync( Id );

        if(token == null) {
            return new FileDownloadTokenGetUserResult
            {
                IsFound = false,
                IsValid = false,
                UserId = null
            };
        }

        var isValid = false;
        // Unlike ValidateToken, this check saves nothing, so the token stays usable. Both methods
        // treat the exact ExpiresAt instant as valid.
        if (DateTime.UtcNow <= token.ExpiresAt && token.Status == FileDownloadTokenStatus.Created)
        {
            isValid = true;
        }

        return new FileDownloadTokenGetUserResult
        {
            IsValid = isValid,
            IsFound = true,
            UserId = token.UserId
        };


    }
}

public class FileDownloadTokenValidateResult
{
    public bool IsValid { get; set; }
    public string? UserId { get; set; }
}
