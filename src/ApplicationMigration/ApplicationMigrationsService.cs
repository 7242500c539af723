/*
 * Runs the application migrations registered in dependency injection for one migration type, each
 * at most once, recording each in a shared history table. Handlers are first checked without
 * touching the database: handler Ids must be unique, and within each assembly the numbers taken
 * from class names must be unique and non-decreasing in registration order. The service then reads
 * the history, keeps the handlers not yet applied, checks that their dependencies exist, and
 * orders them so that each runs after its dependencies. Each handler then runs in its own context
 * and transaction, and the first failure stops the run.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;

namespace AppFrm.Core.ApplicationMigration;

public class ApplicationMigrationsService<TApplicationMigrationType> : IApplicationMigrationsService<TApplicationMigrationType> where TApplicationMigrationType : IApplicationMigrationType
{
    /// <summary>
    /// Used twice per run: once to read the history and once per applied migration, each time with
    /// a new "Default" context.
    /// </summary>
    private IDomainSpecificDbContextFactory<ICoreDbContext> _coreDbContextFactory;
    private readonly IServiceProvider _serviceProvider;
    private ILogger<ApplicationMigrationsService<TApplicationMigrationType>> _logger;
    /// <summary>
    /// Put in front of every exception message so that errors name the migration type, for example
    /// "[SeedData]" for a type named SeedData.
    /// </summary>
    private readonly string _exceptionPrefix = $"[{typeof(TApplicationMigrationType).Name}]";

    public ApplicationMigrationsService(IDomainSpecificDbContextFactory<ICoreDbContext> coreDbContextFactory, IServiceProvider serviceProvider, ILogger<ApplicationMigrationsService<TApplicationMigrationType>> logger)
    {
        _coreDbContextFactory = coreDbContextFactory;
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    /// <summary>
    /// The order matters: all validation that needs no database runs before the history is read,
    /// and ordering needs the filtered pending list.
    /// </summary>
    public async Task MigrateApplicationAsync()
    {
        List<IApplicationMigrationHandler<TApplicationMigrationType>> definedMigrations = GetDefinedMigrations();
        ValidateDuplicateMigrations(definedMigrations);
        List<MigrationAssemblyError> errorsPerAssembly = GetErrorsPerAssembly(GetMigrationsWithNumbers(definedMigrations));
        if (errorsPerAssembly.Any())
        {
            ThrowErrorForAssemblyErrors(errorsPerAssembly);
        }
        List<ApplicationMigrationHistoryItem> appliedMigrations = await GetAppliedMigrations();
        List<IApplicationMigrationHandler<TApplicationMigrationType>> migrationsToApply = GetMigrationsToApply(definedMigrations, appliedMigrations);
        List<IApplicationMigrationHandler<TApplicationMigrationType>> orderedMigrationsToApply = OrderMigrationsToApply(appliedMigrations, migrationsToApply);
        await ApplyMigrations(orderedMigrationsToApply);
    }

    /// <summary>
    /// Rows with a null type are counted as applied for every migration type, so an Id recorded
    /// without a type is never rerun by any of them.
    /// </summary>
    private async Task<List<ApplicationMigrationHistoryItem>> GetAppliedMigrations()
    {
        using (var dbContext = _coreDbContextFactory.CreateDbContext("Default"))
        {
            return await dbContext.ApplicationMigrationHistory
                .Where(h => h.ApplicationMigrationType.Equals(typeof(TApplicationMigrationType).Name) || h.ApplicationMigrationType == null)
                .OrderBy(h => h.AppliedAt)
                .ToListAsync();
        }
    }

    /// <summary>
    /// A handler whose class name carries a number, together with its assembly name, so that
    /// numbering can be checked per assembly.
    /// </summary>
    private class MigrationWithNumber
    {
        public int MigrationNumber { get; set; }
        public IApplicationMigrationHandler<TApplicationMigrationType> MigrationHandler { get; set; }
        public string MigrationAssemblyName { get; set; }
        public string MigrationName { get; internal set; }
    }

    /// <summary>
    /// Problems found in one assembly; it is only built into the error list when at least one of
    /// its two lists is non-empty.
    /// </summary>
    private class MigrationAssemblyError
    {
        public string MigrationAssemblyName { get; set; }
        public Dictionary<int, IGrouping<int, MigrationWithNumber>> DuplicateMigrations { get; set; }
        public List<(string, string)> InvalidOrderMigrations { get; set; }
    }

    /// <summary>
    /// Handlers whose class names do not match the numbered pattern are left out, so they escape
    /// the number checks but still run.
    /// </summary>
    private static List<MigrationWithNumber> GetMigrationsWithNumbers(List<IApplicationMigrationHandler<TApplicationMigrationType>> definedMigrations)
    {
        List<MigrationWithNumber> migrationsWithNumbers = new();
        foreach (var definedMigration in definedMigrations)
        {
            var migrationName = definedMigration.GetType().Name;
            int? migrationNumber = GetMigrationNumber(migrationName);
            if (migrationNumber != null)
            {
                migrationsWithNumbers.Add(new MigrationWithNumber()
                {
                    MigrationNumber = migrationNumber.Value,
                    MigrationAssemblyName = definedMigration.GetType().Assembly.GetName().Name,
                    MigrationName = migrationName,
                    MigrationHandler = definedMigration
                });
            }
        }

        return migrationsWithNumbers;
    }

    /// <summary>
    /// Groups keep registration order within each assembly, and the order check depends on that.
    /// </summary>
    private static List<MigrationAssemblyError> GetErrorsPerAssembly(List<MigrationWithNumber> migrationsWithNumbers)
    {
        return migrationsWithNumbers.GroupBy(m => m.MigrationAssemblyName)
            .Select(assemblyMigrations =>
            {
                // Maps each number used more than once to its handlers; for example, _3_A and _3_B
                // give the entry 3 with both handlers.
                var duplicateMigrations = assemblyMigrations.GroupBy(m => m.MigrationNumber)
                    .Select(m => new { Migration = m, Count = m.Count() })
                    .Where(m => m.Count > 1)
                    .Select(m => m.Migration)
                    .ToDictionary(g => g.Key, g => g);
                int? lastMigrationNumber = null;
                string lastMigrationName = null;
                List<(string, string)> invalidOrderMigrations = new List<(string, string)>();
                // Compares only neighbours in registration order: _1_A, _3_B, _2_C records the
                // pair (_3_B, _2_C), while equal numbers are left to the duplicate check.
                foreach (var migration in assemblyMigrations)
                {
                    if (lastMigrationNumber != null && migration.MigrationNumber != lastMigrationNumber && migration.MigrationNumber < lastMigrationNumber)
                    {
                        invalidOrderMigrations.Add((lastMigrationName, migration.MigrationName));
                    }
                    lastMigrationNumber = migration.MigrationNumber;
                    lastMigrationName = migration.MigrationName;
                }

                return new MigrationAssemblyError()
                {
                    MigrationAssemblyName = assemblyMigrations.First().MigrationAssemblyName,
                    DuplicateMigrations = duplicateMigrations,
                    InvalidOrderMigrations = invalidOrderMigrations
                };    
            }).Where(a => a.DuplicateMigrations.Any() || a.InvalidOrderMigrations.Any())
            .ToList();
    }

    /// <summary>
    /// Gathers every assembly's problems into one message before throwing, so one failure lists all
    /// of them instead of only the first.
    /// </summary>
    private void ThrowErrorForAssemblyErrors(List<MigrationAssemblyError> errorsPerAssembly)
    {
        StringBuilder exceptionMessage = new StringBuilder();
        foreach (MigrationAssemblyError errorPerAssembly in errorsPerAssembly)
        {
            exceptionMessage.AppendLine($"Errors in Assembly: {errorPerAssembly.MigrationAssemblyName}");
            if (errorPerAssembly.DuplicateMigrations.Any())
            {
                exceptionMessage.AppendLine("    Migrations with duplicate number identifiers:");
                foreach (KeyValuePair<int, IGrouping<int, MigrationWithNumber>> duplicateMigration in errorPerAssembly.DuplicateMigrations)
                {
                    // Prints one line per number, for example "3: _3_A, _3_B".
                    exceptionMessage.AppendLine($"        {duplicateMigration.Key}: {string.Join(", ", duplicateMigration.Value.Select(m => m.MigrationName))}");    
                }
            }

            if (errorPerAssembly.InvalidOrderMigrations.Any())
            {
                exceptionMessage.AppendLine("    Migrations with invalid migration number order:");
                foreach ((string previous, string next) invalidOrderMigration in errorPerAssembly.InvalidOrderMigrations)
                {
                    exceptionMessage.AppendLine($"        {invalidOrderMigration.previous}, {invalidOrderMigration.next}");    
                }
            }
        }
        // Always throws, so the caller never goes on to read the history once a numbering error
        // exists.
        throw new ApplicationMigrationException($"{_exceptionPrefix}\n{exceptionMessage}");
    }

    internal static int? GetMigrationNumber(string migrationName)
    {
        // Numbered migrations start with underscore.
        Match m = Regex.Match(migrationName, "^_(\\d+)_.*", RegexOptions.None,
            TimeSpan.FromSeconds(1));
        // "_12_AddUsers" gives 12, while "AddUsers" and "_x_A" give null; digits beyond the int
        // range make int.Parse throw an OverflowException, and a match that takes longer than one
        // second throws a timeout.
        return m.Success ? int.Parse(m.Groups[1].Value) : null;
    }

    // Find the list of migration implementations
    private List<IApplicationMigrationHandler<TApplicationMigrationType>> GetDefinedMigrations()
    {
        // The result keeps the order the container returns, which the order check and the
        // dependency ordering both rely on.
        return _serviceProvider.GetServices<IApplicationMigrationHandler<TApplicationMigrationType>>().ToList();
    }

    /// <summary>
    /// Ids must be unique across all handlers of this type, because both the history and the
    /// dependencies refer to handlers only by Id.
    /// </summary>
    private void ValidateDuplicateMigrations(List<IApplicationMigrationHandler<TApplicationMigrationType>> definedMigrations)
    {
        // Check for duplicates of Id in the defined migrations
        var duplicateIds = definedMigrations
            .GroupBy(m => m.Id)
            .Select(m => new { Id = m.Key, Count = m.Count() })
            .Where(m => m.Count > 1)
            .Select(m => m.Id)
            .ToList();
        if (duplicateIds.Any())
        {
            throw new ApplicationMigrationException(
                $"{_exceptionPrefix} Duplicate migration definitions found: " + string.Join(", ", duplicateIds));
        }
    }

    private List<IApplicationMigrationHandler<TApplicationMigrationType>> GetMigrationsToApply(List<IApplicationMigrationHandler<TApplicationMigrationType>> definedMigrations, List<ApplicationMigrationHistoryItem> appliedMigrations)
    {
        // A handler counts as applied only when its Id is already in the history that was read,
        // not by its class or number.
        List<IApplicationMigrationHandler<TApplicationMigrationType>> migrationsToApply = definedMigrations
            .Where(dm => !appliedMigrations.Any(am => am.Id == dm.Id)).ToList();
        // Check missing dependencies
        var missingDependencies = migrationsToApply
            .Select(mta => new
            {
                ApplicationMigrationHandler = mta,
                MissingDependencies = mta.DependsOn
                    .Where(dep => !appliedMigrations.Any(am => am.Id == dep)
                                  && !migrationsToApply.Any(mta2 => mta2.Id == dep)).ToList()
            }).Where(mta => mta.MissingDependencies.Any())
            .ToList();
        if (missingDependencies.Any())
        {
            throw new ApplicationMigrationException(
                $"{_exceptionPrefix} Missing dependencies for application migrations: " + string.Join(", ", missingDependencies.Select(m => $"[{m.ApplicationMigrationHandler}, missing dependencies: {string.Join(", ", m.MissingDependencies)}]")));
        }

        return migrationsToApply;
    }

    /// <summary>
    /// Removes items from the list it is given, so the caller's pending list is empty when this
    /// returns.
    /// </summary>
    private List<IApplicationMigrationHandler<TApplicationMigrationType>> OrderMigrationsToApply(List<ApplicationMigrationHistoryItem> appliedMigrations, List<IApplicationMigrationHandler<TApplicationMigrationType>> migrationsToApply)
    {
        List<IApplicationMigrationHandler<TApplicationMigrationType>> orderedMigrationsToApply = new();
        // Each pass places one handler, choosing the first pending handler whose dependencies are
        // all applied or already placed; this keeps registration order where dependencies allow
        // it. For example, [A depends on B, B] places B, then A.
        while (migrationsToApply.Any())
        {
            IApplicationMigrationHandler<TApplicationMigrationType>? migrationToApply = null;
            foreach (var mta in migrationsToApply)
            {
                if (mta.DependsOn.Any())
                {
                    if (!mta.DependsOn.All(dep => appliedMigrations.Any(am => am.Id == dep)
                                                  || orderedMigrationsToApply.Any(omta => omta.Id == dep)))
                    {
                        continue;
                    }
                }

                migrationToApply = mta;
                break;
            }

            // If a pass finds no ready handler, the remaining handlers wait on each other, since
            // missing dependencies were already rejected earlier.
            if (migrationToApply != null)
            {
                orderedMigrationsToApply.Add(migrationToApply);
                migrationsToApply.Remove(migrationToApply);
            }
            else
            {
                throw new ApplicationMigrationException(
                    $"{_exceptionPrefix} Application migrations must have circular dependencies. Migrations to check: " +
                    string.Join(", ", migrationsToApply.Select(mta => mta.Id)));
            }
        }

        return orderedMigrationsToApply;
    }

    /// <summary>
    /// Migrations run one by one; each that finishes is committed, so after a failure the earlier
    /// ones stay recorded and are skipped on the next run.
    /// </summary>
    private async Task ApplyMigrations(List<IApplicationMigrationHandler<TApplicationMigrationType>> orderedMigrationsToApply)
    {
        foreach (var migrationToApply in orderedMigrationsToApply)
        {
            try
            {
                using (var dbContext = _coreDbContextFactory.CreateDbContext("Default"))
                {
                    // The history row is saved inside this transaction, so it is committed only
                    // when MigrateAsync and SaveChangesAsync both succeed.
                    var transaction = await dbContext.Database.BeginTransactionAsync();
                    await migrationToApply.MigrateAsync();
                    // Storing the type name lets GetAppliedMigrations find this row on later runs
                    // of this migration type.
                    await dbContext.ApplicationMigrationHistory.AddAsync(new()
                    {
                        Id = migrationToApply.Id,
                        Description = migrationToApply.Description,
                        ApplicationMigrationType = typeof(TApplicationMigrationType).Name,
                        AppliedAt = DateTime.UtcNow
                    });
                    await dbContext.SaveChangesAsync();
                    await transaction.CommitAsync();
                    _logger.LogInformation($"Application migration applied. Id: {migrationToApply.Id}, Description: {migrationToApply.Description}");
                }
            }
            catch (Exception e)
            {
                _logger.LogCritical($"Application migration application failed. Id: {migrationToApply.Id}, Description: {migrationToApply.Description}");
                throw new ApplicationMigrationException($"{_exceptionPrefix} Application migration application failed", e);
            }
        }
    }
}
