/*
 * Unit tests for helpers that need no shared application: counting connections per user, finding
 * SignalR processors by topic, storing JSON files, reordering lists, creating module directories,
 * reading and writing properties, parsing permission policy names and converting dates to UTC.
 */
using System.Dynamic;
using System.Text.Json;
using AppFrm.Core.Abstractions;
using AppFrm.Core.Account;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.Helpers;
using AppFrm.Core.Module;
using AppFrm.Core.PropertyHelpers;
using AppFrm.Core.User;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace AppFrm.Tests;

public class HelperTests
{
    /// <summary>
    /// Record equality compares by value, which lets the file test compare a read-back Greeting
    /// with Assert.Equal.
    /// </summary>
    public record Greeting(string Name);

    /// <summary>
    /// Takes a Greeting request and returns a string.
    /// </summary>
    public class GreetingProcessor : SignalRProcessor<Greeting, string>
    {
        public override Task<string> ProcessAsync(Greeting request) => Task.FromResult("Szia " + request.Name);
    }

    private class Item
    {
        public int Id { get; set; }
        public int Order { get; set; }
    }

    [Fact]
    public void OnlineUsersAreCountedByConnection()
    {
        var repository = new OnlineUsersRepository();
        var userId = Guid.NewGuid().ToString();

        // Two adds and one remove leave a count of 1; the second remove drops the user's entry
        // entirely.
        repository.AddUser(userId);
        repository.AddUser(userId);
        repository.RemoveUser(userId);
        Assert.Contains(new KeyValuePair<string, int>(userId, 1), repository.UsersWithSignalRConnections);
        repository.RemoveUser(userId);
        Assert.DoesNotContain(repository.UsersWithSignalRConnections, u => u.Key == userId);
    }

    [Fact]
    public async Task SignalRTopicsFindTheirProcessor()
    {
        var services = new ServiceCollection();
#pragma warning disable AppFrmSignalR
        // Suppresses the AppFrmSignalR diagnostic reported for this registration.
        services.AddSignalRProcessor<GreetingProcessor>("Greeting");
#pragma warning restore AppFrmSignalR
        var factory = new SignalRProcessorFactory(services.BuildServiceProvider());

        // Registered as "Greeting", found as "GREETING", so topic lookup ignores case.
        var processor = factory.GetSignalRProcessor("GREETING");
        // A JSON element with a lowercase "name" is turned into a Greeting, and a typed Greeting
        // is accepted directly.
        Assert.Equal("Szia Anna", await processor.ProcessAsync(JsonDocument.Parse("{\"name\":\"Anna\"}").RootElement));
        Assert.Equal("Szia Béla", await processor.ProcessAsync(new Greeting("Béla")));
        // An unregistered topic gives null, not an exception.
        Assert.Null(factory.GetSignalRProcessor("Unknown"));
    }

    [Fact]
    public async Task FileSystemRepositoryStoresJsonFiles()
    {
        var folder = Directory.CreateTempSubdirectory("appfrm-files").FullName;
        try
        {
            var repository = new FileSystemRepository(Options.Create(new FileSettingsOptions { FileSharePath = folder }), null);

            await repository.SaveToFileAsync("greeting.json", new Greeting("Anna"), "sub");
            Assert.Equal(new Greeting("Anna"), await repository.ReadFromFileAsync<Greeting>("greeting.json", "sub"));
            // A missing file reads as null.
            Assert.Null(await repository.ReadFromFileAsync<Greeting>("missing.json"));
            // A share path of only whitespace is rejected when reading.
            await Assert.ThrowsAsync<ArgumentException>(() =>
                new FileSystemRepository(Options.Create(new FileSettingsOptions { FileSharePath = " " }), null).ReadFromFileAsync<Greeting>("greeting.json"));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ReorderMovesOneItemAndShiftsTheOthers()
    {
        var items = new List<Item> { new() { Id = 10, Order = 1 }, new() { Id = 20, Order = 2 }, new() { Id = 30, Order = 3 } };

        // Moving Id 30 to order 1 shifts the others up: orders 1, 2, 3 for Ids 10, 20, 30 become
        // 2, 3, 1.
        items.Reorder(30, 1, i => i.Id, i => i.Order, (i, order) => i.Order = order);
        Assert.Equal([2, 3, 1], items.Select(i => i.Order));

        // Zero-based, the target 9 is beyond the three items, so Id 20 ends last at 2 and the rest
        // are renumbered from 0 in their current order: 30 gets 0 and 10 gets 1.
        items.Reorder(20, 9, i => i.Id, i => i.Order, (i, order) => i.Order = order, zeroBased: true);
        Assert.Equal([1, 2, 0], items.Select(i => i.Order));
    }

    [Fact]
    public void ModuleDirectoryIsCreatedUnderTheShare()
    {
        var folder = Directory.CreateTempSubdirectory("appfrm-module").FullName;
        try
        {
            // With no subfolder, the path is the module folder under the share.
            Assert.Equal(Path.Combine(folder, "Core"), ModuleHelper.BuildAndEnsureModuleDirectory(folder, "Core", null));
            var exports = ModuleHelper.BuildAndEnsureModuleDirectory(folder, "Core", "Exports");
            Assert.True(Directory.Exists(exports));
            // An empty share path throws.
            Assert.Throws<ArgumentException>(() => ModuleHelper.BuildAndEnsureModuleDirectory("", "Core", null));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void PropertyAccessorReadsAndWritesTypesAndExpandoObjects()
    {
        var item = new Item { Id = 1 };
        // Over a typed object, values are written through to its properties; an unknown name
        // reports Exists false, and reading it throws.
        var itemAccessor = new PropertyAccessor(item);
        itemAccessor["Order"].Value = 5;
        Assert.Equal(5, item.Order);
        Assert.False(itemAccessor["Name"].Exists);
        Assert.Throws<PropertyDoesNotExistsException>(() => itemAccessor["Name"].Value);

        dynamic expando = new ExpandoObject();
        expando.Id = 1;
        // Over an ExpandoObject, setting an absent member's Value adds it.
        var expandoAccessor = new PropertyAccessor(expando);
        Assert.Equal(1, expandoAccessor["Id"].Value);
        Assert.False(expandoAccessor["Name"].Exists);
        expandoAccessor["Name"].Value = "Anna";
        Assert.Equal("Anna", (string)expando.Name);
    }

    [Fact]
    public void PermissionComesFromItsPolicyName()
    {
        // The "Permission:" prefix is removed to give the claim value; the last argument sets the
        // resource type name.
        var permission = Permission.FromPolicyName("Permission:Users.Edit", "Felhasználók szerkesztése", "", "User");

        Assert.Equal("Users.Edit", permission.ClaimValue);
        Assert.Equal("Users.Edit", permission.ToString());
        Assert.Equal("User", permission.ResourceTypeName);
        // A name without that prefix is rejected.
        Assert.Throws<ArgumentException>(() => Permission.FromPolicyName("Users.Edit", "", ""));
    }

    [Fact]
    public void UtcDateTimeConverterKeepsUtc()
    {
        var converter = new UtcDateTimeConverter();
        var local = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Local);

        // Writing converts local times to UTC, reading marks unspecified values as UTC, and null
        // passes through.
        Assert.Equal(local.ToUniversalTime(), converter.ConvertToProvider(local));
        Assert.Equal(DateTimeKind.Utc, ((DateTime)converter.ConvertFromProvider(new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Unspecified))).Kind);
        Assert.Null(converter.ConvertToProvider(null));
        // A DateTime built from a date alone has Kind Unspecified, which the converter refuses to
        // write.
        Assert.Throws<InvalidTimeZoneException>(() => converter.ConvertToProvider(new DateTime(2026, 12, 13)));
    }
}
