/*
 * Runs ApplicationMigrationsService against the shared database with handlers supplied by each
 * test, recording in _applied the description of every handler that ran. One test checks that
 * handlers run in dependency order and that a second run applies nothing again but leaves history
 * rows. The other checks that duplicate ids, missing dependencies, cycles and badly numbered class
 * names are rejected before any handler runs.
 */
using AppFrm.Core.ApplicationMigration;
using AppFrm.Core.EntityFramework;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace AppFrm.Tests;

[Collection("app")]
public class ApplicationMigrationTests(AppFixture fixture)
{
    /// <summary>
    /// xUnit makes a new instance of the test class for each test, so each test starts with an
    /// empty list.
    /// </summary>
    private readonly List<string> _applied = new();

    /// <summary>
    /// MigrateAsync only appends Description, so the order of entries in the shared list is the
    /// order the service ran the handlers in.
    /// </summary>
    public class Migration(string id, List<string> applied, params string[] dependsOn) : IApplicationMigrationHandler<ApplicationDataMigration>
    {
        public Guid Id { get; } = Guid.Parse(id);
        public string Description => "Test migration " + id;
        public List<Guid> DependsOn { get; } = dependsOn.Select(Guid.Parse).ToList();

        public Task MigrateAsync()
        {
            applied.Add(Description);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The service checks the number in these class names: passing _3_Third before _1_First, or two
    /// classes numbered 3, is rejected as the second test expects.
    /// </summary>
    public class _1_First(List<string> applied) : Migration("00000000-0000-0000-0000-0000000000a1", applied);
    public class _3_Third(List<string> applied) : Migration("00000000-0000-0000-0000-0000000000a3", applied);
    public class _3_Other(List<string> applied) : Migration("00000000-0000-0000-0000-0000000000b3", applied);

    /// <summary>
    /// The application's migration service, with the handlers that a module would register.
    /// </summary>
    private Task MigrateAsync(params IApplicationMigrationHandler<ApplicationDataMigration>[] handlers)
    {
        // A separate provider holds only the test's handlers, so the service sees just these,
        // while the context factory and logger come from the application.
        var services = new ServiceCollection();
        foreach (var handler in handlers)
        {
            services.AddSingleton(handler);
        }

        using var scope = fixture.App.Services.CreateScope();
        return new ApplicationMigrationsService<ApplicationDataMigration>(
            scope.ServiceProvider.GetRequiredService<IDomainSpecificDbContextFactory<ICoreDbContext>>(),
            services.BuildServiceProvider(),
            scope.ServiceProvider.GetRequiredService<ILogger<ApplicationMigrationsService<ApplicationDataMigration>>>()).MigrateApplicationAsync();
    }

    [Fact]
    public async Task HandlersRunInDependencyOrderOnce()
    {
        // Ids unique to this test, because the history table keeps rows from other tests for the
        // whole run.
        const string first = "10000000-0000-0000-0000-000000000001", second = "10000000-0000-0000-0000-000000000002";
        // The dependent migration is registered first, so the order observed must come from
        // DependsOn rather than from registration.
        var handlers = new[] { new Migration(second, _applied, first), new Migration(first, _applied) };

        await MigrateAsync(handlers);
        // Both ids are now in the history, so this run adds nothing to _applied.
        await MigrateAsync(handlers);

        Assert.Equal(["Test migration " + first, "Test migration " + second], _applied);
        using var db = fixture.CreateDbContext();
        // Filtering by the two ids ignores history rows written by other tests.
        var history = await db.ApplicationMigrationHistory.Where(h => h.Id == Guid.Parse(first) || h.Id == Guid.Parse(second)).ToListAsync();
        Assert.Equal(2, history.Count);
        Assert.All(history, h => Assert.Equal(nameof(ApplicationDataMigration), h.ApplicationMigrationType));
    }

    [Fact]
    public async Task InvalidDefinitionsThrowBeforeAnythingIsApplied()
    {
        // None of these calls may run a handler; the Assert.Empty at the end proves validation
        // happens before anything is applied.
        const string a = "20000000-0000-0000-0000-00000000000a", b = "20000000-0000-0000-0000-00000000000b", missing = "20000000-0000-0000-0000-00000000000c";

        var duplicate = await Assert.ThrowsAsync<ApplicationMigrationException>(() => MigrateAsync(new Migration(a, _applied), new Migration(a, _applied)));
        Assert.Contains("Duplicate migration definitions found: " + a, duplicate.Message);
        // b depends on c, which no registered handler provides.
        var missingDependency = await Assert.ThrowsAsync<ApplicationMigrationException>(() => MigrateAsync(new Migration(a, _applied), new Migration(b, _applied, missing)));
        Assert.Contains("missing dependencies: " + missing, missingDependency.Message);
        // a depends on b and b on a.
        var cycle = await Assert.ThrowsAsync<ApplicationMigrationException>(() => MigrateAsync(new Migration(a, _applied, b), new Migration(b, _applied, a)));
        Assert.Contains("circular dependencies", cycle.Message);
        var order = await Assert.ThrowsAsync<ApplicationMigrationException>(() => MigrateAsync(new _3_Third(_applied), new _1_First(_applied)));
        Assert.Contains("_3_Third, _1_First", order.Message);
        var number = await Assert.ThrowsAsync<ApplicationMigrationException>(() => MigrateAsync(new _3_Third(_applied), new _3_Other(_applied)));
        Assert.Contains("3: _3_Third, _3_Other", number.Message);

        Assert.Empty(_applied);
    }
}
