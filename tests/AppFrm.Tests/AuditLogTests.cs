/*
 * Writes one audit entry through IAuditLogService and reads it back, checking event type, message,
 * user, the calling method's name, and that Data holds JSON with the event type and the passed
 * object.
 */
using AppFrm.Core.AuditLogging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AppFrm.Tests;

[Collection("app")]
public class AuditLogTests(AppFixture fixture)
{
    [Fact]
    public async Task CreateLogWritesOneAuditRow()
    {
        // A random correlation id lets SingleAsync find exactly this row, although the shared
        // database keeps rows from other tests.
        var correlationId = Random.Shared.Next(1, int.MaxValue);

        fixture.App.Services.GetRequiredService<IAuditLogService>()
            .CreateLog(AuditLogEventType.Create("UserLoggedIn"), "Belépés", "user-1", new { Browser = "Firefox" }, correlationId);

        using var db = fixture.CreateDbContext();
        var log = await db.AuditLogs.SingleAsync(l => l.CorrelationID == correlationId);
        Assert.Equal("UserLoggedIn", log.EventType);
        Assert.Equal("Belépés", log.Message);
        Assert.Equal("user-1", log.AspNetUsers_Id);
        // The service records the method that called CreateLog.
        Assert.Equal(nameof(CreateLogWritesOneAuditRow), log.CallerMethod);
        Assert.Contains("\"EventType\":\"UserLoggedIn\"", log.Data);
        Assert.Contains("Firefox", log.Data);
    }
}
