/*
 * Exercises the maintenance background service against the shared app and its database. Events are
 * stored through a short-lived DbContext, and then single passes of DoWorkAsync are run. The tests
 * check which SignalR methods those passes send, either through a real hub client or through a
 * recorder with a fixed clock. The status grid and its cancel action are also called directly, and
 * their effect is read back from the database.
 */
using AppFrm.BackgroundServices.Dtos;
using AppFrm.Core.Abstractions;
using AppFrm.Core.Entities;
using AppFrm.Core.Maintenance;
using AppFrm.Hubs;
using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AppFrm.Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel with each other.
/// </summary>
[Collection("app")]
public class MaintenanceTests(AppFixture fixture)
{
    /// <summary>
    /// Keeps only the method names of broadcasts. A per-user send throws NotSupportedException
    /// instead.
    /// </summary>
    private class RecordingSignalR : ISignalR
    {
        public List<string> Sent { get; } = new();

        public Task SendToUserAsync(string userId, string method, CancellationToken cancellationToken = default, params object[] arguments) =>
            throw new NotSupportedException();

        public Task SendToAllUsersAsync(string method, CancellationToken cancellationToken = default, params object[] arguments)
        {
            Sent.Add(method);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Returns the same instant on every read and counts the reads, so a test can tell that a pass
    /// has reached the clock.
    /// </summary>
    private class FixedClock(DateTime utcNow) : IDateTimeProvider
    {
        public int Reads { get; private set; }

        public DateTime UtcNow
        {
            get
            {
                Reads++;
                return utcNow;
            }
        }
    }

    /// <summary>
    /// Uses its own context and saves at once, so the service's separate context can see the row.
    /// The returned entity carries the Id that a test later compares against.
    /// </summary>
    private async Task<MaintenanceEvent> AddEventAsync(DateTime plannedStartDate, DateTime? canceledDate = null)
    {
        using var db = fixture.CreateDbContext();
        // The Guid makes each message unique, so a reminder or audit row from another test cannot
        // satisfy the assertion.
        var maintenanceEvent = new MaintenanceEvent { PlannedStartDate = plannedStartDate, Message = "Karbantartás " + Guid.NewGuid(), CanceledDate = canceledDate };
        db.MaintenanceEvents.Add(maintenanceEvent);
        await db.SaveChangesAsync();
        return maintenanceEvent;
    }

    /// <summary>
    /// One pass of DoWorkAsync: its wait for the next minute is cancelled once the pass is done (from
    /// the first read of the clock on, the pass runs without waiting).
    /// </summary>
    private static async Task RunOnePassAsync(MaintenanceBackgroundService service, Func<bool> done)
    {
        // The 10-second timeout bounds the test if done never becomes true.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var pass = service.DoWorkAsync(stop.Token);
        while (!done() && !stop.IsCancellationRequested)
        {
            await Task.Delay(50);
        }
        // Cancelling here ends the pass's wait for the next minute, which would otherwise keep
        // DoWorkAsync running.
        stop.Cancel();
        // Only cancellation is swallowed, so any other failure inside the pass still fails the
        // test.
        try
        {
            await pass;
        }
        catch (OperationCanceledException)
        {
        }
    }

    [Fact]
    public async Task ReminderReachesTheHubsClients()
    {
        // 30.5 minutes is the offset that the next test expects to trigger a reminder, and the
        // real clock barely moves before the pass runs.
        var maintenanceEvent = await AddEventAsync(DateTime.UtcNow.AddMinutes(30.5));
        await using var connection = new HubConnectionBuilder().WithUrl(fixture.App.Urls.First() + NotificationHub.Path).Build();
        var received = new TaskCompletionSource<MaintenanceEventDto>();
        // TrySetResult ignores any later reminder instead of throwing.
        connection.On<MaintenanceEventDto>("NotifyAboutPlannedMaintenanceReminder", dto => received.TrySetResult(dto));
        await connection.StartAsync();

        using var scope = fixture.App.Services.CreateScope();
        // Resolved from the app's container, this service broadcasts through the real hub, so the
        // pass ends once the client has the message.
        await RunOnePassAsync(scope.ServiceProvider.GetRequiredService<MaintenanceBackgroundService>(), () => received.Task.IsCompleted);

        Assert.Equal(maintenanceEvent.Message, (await received.Task).Message);
    }

    [Fact]
    public async Task ReminderIsSentOnlyInTheMinuteBeforeTheWarning()
    {
        var plannedStartDate = DateTime.UtcNow.AddHours(2);
        using var scope = fixture.App.Services.CreateScope();

        // Each tuple is (minutes before start, canceled, reminder expected). For example, at 31.1
        // the clock reads start minus 31.1 minutes and nothing is sent, while at 30.5 the reminder
        // goes out.
        foreach (var (minutesBefore, canceled, sent) in new[] { (31.1, false, false), (30.5, false, true), (29.9, false, false), (30.5, true, false) })
        {
            await AddEventAsync(plannedStartDate, canceled ? DateTime.UtcNow : null);
            var signalR = new RecordingSignalR();
            var clock = new FixedClock(plannedStartDate.AddMinutes(-minutesBefore));
            // The recorder and clock fill the matching constructor parameters, and everything else
            // comes from the scope.
            var service = ActivatorUtilities.CreateInstance<MaintenanceBackgroundService>(scope.ServiceProvider, signalR, (IDateTimeProvider)clock);
            await RunOnePassAsync(service, () => clock.Reads > 0);
            Assert.Equal(sent, signalR.Sent.Contains("NotifyAboutPlannedMaintenanceReminder"));
        }
    }

    [Fact]
    public async Task StatusListsEventsAndCancelActionCancels()
    {
        var canceled = await AddEventAsync(DateTime.UtcNow.AddDays(1), DateTime.UtcNow);
        var open = await AddEventAsync(DateTime.UtcNow.AddDays(2));
        using var scope = fixture.App.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<MaintenanceBackgroundService>();

        // Take = 2 asks for two rows, and the test expects the open event, which starts later,
        // ahead of the canceled one.
        var rows = (await service.GetStatusAsync(new DataSourceLoadOptionsBase { Take = 2 }, CancellationToken.None))
            .Rows.Data.Cast<BackgroundServiceStatusRowDto>().ToList();
        Assert.Equal([open.Id.ToString(), canceled.Id.ToString()], rows.Select(r => r.Id));
        // Only the open event offers the cancel action, and the canceled one offers none.
        Assert.Equal("Karbantartás törlése", Assert.Single(rows[0].Actions).Name);
        Assert.Empty(rows[1].Actions);

        // An unknown action id gives a failed result, not an exception.
        Assert.False((await service.DoActionAsync(new() { ActionId = "Ismeretlen", StatusRowId = open.Id.ToString() }, CancellationToken.None)).IsSuccess);
        var result = await service.DoActionAsync(new() { ActionId = "Karbantartás törlése", StatusRowId = open.Id.ToString() }, CancellationToken.None);
        Assert.True(result.IsSuccess);
        // A fresh context reads the saved CanceledDate from the database rather than from a
        // tracked entity.
        using var db = fixture.CreateDbContext();
        Assert.NotNull((await db.MaintenanceEvents.SingleAsync(e => e.Id == open.Id)).CanceledDate);
    }
}
