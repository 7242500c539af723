/*
 * Runs a periodic loop that deletes file download tokens that are past the cleanup cutoff or no
 * longer in the Created state, and shows the same set of tokens as status rows for a grid.
 * DoWorkAsync opens a fresh context on each pass, loads the tokens to delete, removes them inside
 * a transaction, then waits for the configured period. GetStatusAsync applies the same filter on
 * its own context and hands the mapped rows to DataSourceLoader. Both read settings through
 * IOptionsMonitor, so changed values take effect on the next pass or call.
 */
using AppFrm.BackgroundServices.Dtos;
using AppFrm.BackgroundServices.Services;
using AppFrm.Core.EntityFramework;
using DevExtreme.AspNet.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AppFrm.Core.FileDownloadTokens;

public class FileDownloadTokenCleanupBackgroundService : IBackgroundService, IBackgroundServiceStatusProvider
{

    private readonly ILogger _logger;
    private readonly IDomainSpecificDbContextFactory<ICoreDbContext> _dbContextFactory;
    /// <summary>
    /// Read on every pass rather than once, so edits to the lifetime or period apply without a
    /// restart.
    /// </summary>
    private readonly IOptionsMonitor<FileDownloadTokenOptions> _options;

    public string Name { get; set; }

    public FileDownloadTokenCleanupBackgroundService(ILogger<FileDownloadTokenCleanupBackgroundService> logger,
        IDomainSpecificDbContextFactory<ICoreDbContext> dbContextFactory, IOptionsMonitor<FileDownloadTokenOptions> options)
    {
        _logger = logger;
        _dbContextFactory = dbContextFactory;
        _options = options;
    }

    public async Task DoWorkAsync(CancellationToken cancellationToken)
    {
        _logger.LogDebug($"DoWork started (FileDownloadTokenCleanupScopedService)");
        // Cancellation during the delay makes Task.Delay throw OperationCanceledException, so the
        // method usually ends by throwing, not by leaving the loop. Nothing here catches database
        // errors, so one of those also ends the loop.
        while (!cancellationToken.IsCancellationRequested)
        {
            // A new context per pass keeps tracked tokens from piling up across passes. It is
            // disposed before the delay.
            using (var dbContext = _dbContextFactory.CreateDbContext("Default"))
            {
                // The cutoff lies a full lifetime before now, and ExpiresAt was already set a
                // lifetime after creation. With a 30-minute lifetime, a token made at 10:00
                // expires at 10:30 and is deleted by the first pass after 11:00, unless it was
                // used or invalidated first.
                var expiresAt = DateTime.UtcNow.Subtract(TimeSpan.FromMinutes(_options.CurrentValue.TokenExpirationInMinutes));
                List<Entities.FileDownloadToken> deletableTokens = await dbContext.FileDownloadTokens
                    .Where(i => i.ExpiresAt < expiresAt || i.Status != FileDownloadTokenStatus.Created)
                    .ToListAsync(cancellationToken);

                // When nothing matches, no transaction is opened and nothing is saved.
                if (deletableTokens.Count > 0)
                {
                    // All removals go out in one SaveChanges inside an explicit transaction. If
                    // saving throws, disposing the uncommitted transaction rolls it back and no
                    // tokens are deleted.
                    using (var transaction = await dbContext.Database.BeginTransactionAsync(cancellationToken))
                    {
                        foreach (var token in deletableTokens)
                        {
                            dbContext.FileDownloadTokens.Remove(token);
                        }

                        await dbContext.SaveChangesAsync(cancellationToken);
                        await transaction.CommitAsync(cancellationToken);
                    }
                }
            }

            // The wait starts after the pass finishes, so passes are spaced by the period plus the
            // pass time. A period of zero makes passes run back to back.
            await Task.Delay(TimeSpan.FromMinutes(_options.CurrentValue.CleanupPeriodInMinutes), cancellationToken);
        }
    }

    /// <summary>
    /// Lists the tokens that a cleanup pass run now would delete, using the same cutoff and status
    /// filter.
    /// </summary>
    public async Task<BackgroundServiceStatusDto?> GetStatusAsync(DataSourceLoadOptionsBase loadOptions, CancellationToken cancellationToken)
    {
        using ICoreDbContext db = _dbContextFactory.CreateDbContext("Default");

        var expiresAt = DateTime.UtcNow.Subtract(TimeSpan.FromMinutes(_options.CurrentValue.TokenExpirationInMinutes));
        var data = await db.FileDownloadTokens
            .Where(i => i.ExpiresAt < expiresAt || i.Status != FileDownloadTokenStatus.Created)
            .ToListAsync(cancellationToken);
        BackgroundServiceStatusDto result = new()
        {
            Columns = BackgroundServiceStatusDto.GetDefaultColumns(),
        };
        List<BackgroundServiceStatusRowDto> dtos = [];

        if (data != null)
        {
            foreach (var item in data)
            {
                // Each token becomes one row: its Guid as text, its audit fields, its status name
                // as the message, and no actions.
                var dto = new FileDownloadTokenCleanupBackgroundServiceStatusRow()
                {
                    Id = item.Id.ToString(),
                    CreatedBy = item.CreatedBy,
                    CreatedAt = item.CreatedDate,
                    UpdatedBy = item.UpdatedBy,
                    UpdatedAt = item.UpdatedDate,
                    Message = item.Status.ToString(),
                    Actions = [],
                };
                dtos.Add(dto);
            }
        } 

        // DataSourceLoader applies the grid's sorting, filtering, grouping and paging in memory to
        // the full list built above.
        result.Rows = DataSourceLoader.Load(dtos, loadOptions);

        return result;
    }
}

/// <summary>
/// Empty subclass that gives this service's status rows their own type and adds no members.
/// </summary>
public class FileDownloadTokenCleanupBackgroundServiceStatusRow : BackgroundServiceStatusRowDto
{
}
