/*
 * Exercises IFileDownloadTokenService on the shared database. A token created for a use,
 * parameters and user is found by GetUserByToken and passes ValidateToken once, after which both
 * report it invalid; a wrong use, wrong parameters, expiry and unknown ids all fail. A third test
 * seeds three tokens and checks the cleanup background service's status paging and that a work
 * pass deletes the expired and used ones.
 */
using AppFrm.Core.Entities;
using AppFrm.Core.FileDownloadTokens;
using DevExtreme.AspNet.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AppFrm.Tests;

[Collection("app")]
public class FileDownloadTokenTests(AppFixture fixture)
{
    /// <summary>
    /// Resolved from the root provider on each access.
    /// </summary>
    private IFileDownloadTokenService Service => fixture.App.Services.GetRequiredService<IFileDownloadTokenService>();

    [Fact]
    public async Task TokenFindsItsUserAndIsValidOnce()
    {
        var token = await Service.CreateToken("report", "id=5", "user-1");

        var user = await Service.GetUserByToken(token);
        Assert.True(user.IsFound);
        Assert.True(user.IsValid);
        Assert.Equal("user-1", user.UserId);

        var first = await Service.ValidateToken(token, "report", "id=5");
        Assert.True(first.IsValid);
        Assert.Equal("user-1", first.UserId);
        // The first successful validation marks the token used, so both later checks fail.
        Assert.False((await Service.ValidateToken(token, "report", "id=5")).IsValid);
        Assert.False((await Service.GetUserByToken(token)).IsValid);
    }

    [Fact]
    public async Task WrongUseExpiryAndUnknownTokensAreNotValid()
    {
        var wrongUser = await Service.CreateToken("report", "id=5", "user-1");
        // A failed validation with the wrong use still spends the token: the correct use
        // afterwards fails too.
        Assert.False((await Service.ValidateToken(wrongUser, "export", "id=5")).IsValid);
        Assert.False((await Service.ValidateToken(wrongUser, "report", "id=5")).IsValid);

        var wrongParameters = await Service.CreateToken("report", "id=5", "user-1");
        // The same holds for wrong parameters: id=6 fails, and then id=5 fails as well.
        Assert.False((await Service.ValidateToken(wrongParameters, "report", "id=6")).IsValid);
        Assert.False((await Service.ValidateToken(wrongParameters, "report", "id=5")).IsValid);

        // Parameters may be null.
        var expired = await Service.CreateToken("report", null, "user-1");
        using (var db = fixture.CreateDbContext())
        {
            // Moves the expiry a second into the past directly in the database, bypassing the
            // service.
            await db.FileDownloadTokens.Where(t => t.Id == expired).ExecuteUpdateAsync(s => s.SetProperty(t => t.ExpiresAt, DateTime.UtcNow.AddSeconds(-1)));
        }
        Assert.False((await Service.GetUserByToken(expired)).IsValid);
        Assert.False((await Service.ValidateToken(expired, "report", null)).IsValid);

        // An empty use name is rejected at creation.
        await Assert.ThrowsAsync<FileDownloadTokedValidationException>(() => Service.CreateToken("", "id=5", "user-1"));
        var unknown = await Service.GetUserByToken(Guid.NewGuid());
        Assert.False(unknown.IsFound);
        Assert.False((await Service.ValidateToken(Guid.NewGuid(), "report", "id=5")).IsValid);
    }

    [Fact]
    public async Task CleanupDeletesExpiredAndUsedTokens()
    {
        using var scope = fixture.App.Services.CreateScope();
        var cleanup = scope.ServiceProvider.GetRequiredService<FileDownloadTokenCleanupBackgroundService>();
        Guid expired = Guid.NewGuid(), used = Guid.NewGuid(), fresh = Guid.NewGuid();
        using (var db = fixture.CreateDbContext())
        {
            // Deletes every token first so the counts below are exact.
            await db.FileDownloadTokens.ExecuteDeleteAsync();
            db.FileDownloadTokens.AddRange(
                new FileDownloadToken { Id = expired, UsedBy = "report", ExpiresAt = DateTime.UtcNow.AddDays(-1) },
                new FileDownloadToken { Id = used, UsedBy = "report", Status = FileDownloadTokenStatus.Used, ExpiresAt = DateTime.UtcNow.AddMinutes(5) },
                new FileDownloadToken { Id = fresh, UsedBy = "report", ExpiresAt = DateTime.UtcNow.AddMinutes(5) });
            await db.SaveChangesAsync();
        }

        // The expired and used tokens are counted, so TotalCount is 2; Skip 1 and Take 1 return
        // one of them, and either one is accepted.
        var status = await cleanup.GetStatusAsync(new DataSourceLoadOptionsBase { Skip = 1, Take = 1 }, CancellationToken.None);
        Assert.Equal(2, status.Rows.TotalCount);
        var row = Assert.IsType<FileDownloadTokenCleanupBackgroundServiceStatusRow>(Assert.Single(status.Rows.Data.Cast<object>()));
        Assert.Contains(row.Id, new[] { expired.ToString(), used.ToString() });

        using var stop = new CancellationTokenSource();
        // DoWorkAsync keeps running until the token is cancelled, so the loop polls up to 100
        // times, 100 ms apart, until one row is left.
        var pass = cleanup.DoWorkAsync(stop.Token);
        using (var db = fixture.CreateDbContext())
        {
            for (var i = 0; i < 100 && await db.FileDownloadTokens.CountAsync() > 1; i++)
            {
                await Task.Delay(100);
            }
            stop.Cancel();
            // Cancelling ends the pass with OperationCanceledException or a subclass of it.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => pass);
            Assert.Equal(fresh, (await db.FileDownloadTokens.SingleAsync()).Id);
        }
    }
}
