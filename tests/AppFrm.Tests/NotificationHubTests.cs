/*
 * Tests the notification hub over real SignalR connections to the running app. The access token
 * given at connect is treated by the app as the user id: it is what the online-user counts and the
 * audit log record, while a null token stays anonymous. Connection tracking updates
 * asynchronously, so counts are polled until they match. Processor calls go through the hub's
 * Process method by topic name.
 */
using AppFrm.Core.Abstractions;
using AppFrm.Core.AuditLogging;
using AppFrm.Core.User;
using AppFrm.Hubs;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AppFrm.Tests;

[Collection("app")]
public class NotificationHubTests(AppFixture fixture)
{
    /// <summary>
    /// The call sends this topic lower-cased, so topic lookup is expected to ignore case.
    /// </summary>
    public const string Topic = "Echo";

    /// <summary>
    /// Used as both the request and the response type.
    /// </summary>
    public class EchoRequest
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// The processor that AppFixture adds as a module would: it writes an audit log with the request.
    /// </summary>
    public class EchoProcessor(IAuditLogService auditLogService) : SignalRProcessor<EchoRequest, EchoRequest>
    {
        public override Task<EchoRequest> ProcessAsync(EchoRequest request)
        {
            auditLogService.CreateLog(AuditLogEventType.Create("Echo"), request);
            // Text must not be null here.
            return Task.FromResult(new EchoRequest { Text = request.Text.ToUpperInvariant() });
        }
    }

    private async Task<HubConnection> ConnectAsync(string token)
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(fixture.App.Urls.First() + NotificationHub.Path, options => options.AccessTokenProvider = () => Task.FromResult(token))
            .Build();
        await connection.StartAsync();
        return connection;
    }

    /// <summary>
    /// Copies a snapshot on each try. After 100 retries, about five seconds, it returns the last
    /// snapshot anyway, so the assertions report the actual state.
    /// </summary>
    private async Task<Dictionary<string, int>> OnlineUsersAsync(Func<Dictionary<string, int>, bool> expected)
    {
        var provider = fixture.App.Services.GetRequiredService<IOnlineUsersProvider>();
        for (var tries = 0; ; tries++)
        {
            var users = provider.UsersWithSignalRConnections.ToDictionary(u => u.Key, u => u.Value);
            if (expected(users) || tries == 100)
            {
                return users;
            }
            await Task.Delay(50);
        }
    }

    [Fact]
    public async Task ConnectionsAreCountedPerSignedInUserAndSendToUserReachesOnlyThatUser()
    {
        // Two connections under one token must count as 2 for that user.
        var user1 = new[] { await ConnectAsync("user-1"), await ConnectAsync("user-1") };
        var user2 = await ConnectAsync("user-2");
        // The anonymous connection must not appear, which is why the count of users is 2.
        var anonymous = await ConnectAsync(null);
        var received = new List<string>();
        // Handlers may run on other threads, so the list is locked.
        user1[0].On<string>("Hello", text => { lock (received) received.Add("user-1: " + text); });
        var user2Received = new TaskCompletionSource<string>();
        user2.On<string>("Hello", text => user2Received.TrySetResult(text));

        var users = await OnlineUsersAsync(u => u.GetValueOrDefault("user-1") == 2 && u.GetValueOrDefault("user-2") == 1);
        Assert.Equal(2, users["user-1"]);
        Assert.Equal(1, users["user-2"]);
        Assert.Equal(2, users.Count);

        await fixture.App.Services.GetRequiredService<ISignalR>().SendToUserAsync("user-2", "Hello", CancellationToken.None, "szia");
        Assert.Equal("szia", await user2Received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // Checked after user-2 has its message, which shows that user-1's connections got nothing.
        Assert.Empty(received);

        await user1[1].DisposeAsync();
        await user2.DisposeAsync();
        // Closing one of user-1's two connections lowers its count, and user-2 drops out once its
        // only connection closes.
        Assert.Equal(1, (await OnlineUsersAsync(u => u.Count == 1))["user-1"]);
        await user1[0].DisposeAsync();
        await anonymous.DisposeAsync();
        // Users whose last connection has closed are removed entirely.
        Assert.Empty(await OnlineUsersAsync(u => u.Count == 0));
    }

    [Fact]
    public async Task ProcessorAnswersTheCallerAndLogsItsIdAndUnknownTopicIsAnError()
    {
        await using var connection = await ConnectAsync("user-3");
        var text = "szia " + Guid.NewGuid();

        var response = await connection.InvokeAsync<EchoRequest>("Process", Topic.ToLowerInvariant(), new EchoRequest { Text = text });

        Assert.Equal(text.ToUpperInvariant(), response.Text);
        using (var db = fixture.CreateDbContext())
        {
            // The Guid in the text finds this call's log row alone.
            var log = await db.AuditLogs.SingleAsync(l => l.Data.Contains(text));
            Assert.Equal("Echo", log.EventType);
            // The log is attributed to the calling connection's user.
            Assert.Equal("user-3", log.AspNetUsers_Id);
        }

        // An unknown topic reaches the client as a HubException whose message quotes the topic.
        var error = await Assert.ThrowsAsync<HubException>(() => connection.InvokeAsync<object>("Process", "Ismeretlen", new EchoRequest()));
        Assert.Contains("'Ismeretlen'", error.Message);
    }
}
