namespace AppFrm.ApplicationDb.Core;

using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using AppFrm.Core.Auditing;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityConfigurations;
using AppFrm.Core.EntityFramework;
using AppFrm.Core.User;

/// <summary>
/// The framework's own tables: identity, file download tokens, application migration history,
/// audit logs and maintenance events.
/// </summary>
public class CoreDbContext : IdentityDbContext<ApplicationUser, ApplicationRole, string>, ICoreDbContext
{
    private readonly ICurrentUserProvider _currentUserProvider;

    public CoreDbContext(DbContextOptions<CoreDbContext> options, ICurrentUserProvider currentUserProvider) : base(options)
    {
        _currentUserProvider = currentUserProvider;
    }

    public DbSet<FileDownloadToken> FileDownloadTokens { get; set; }

    public DbSet<ApplicationMigrationHistoryItem> ApplicationMigrationHistory { get; set; }

    public DbSet<AuditLog> AuditLogs { get; set; }

    public DbSet<MaintenanceEvent> MaintenanceEvents { get; set; }

    /// <summary>
    /// The entities' plain string properties may hold null (e.g. CreatedBy outside a request), so
    /// the nullable annotations of the build do not make their columns required.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Conventions.Remove(typeof(NonNullableReferencePropertyConvention));
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);
        builder.ApplyCoreConfigurations();
    }

    /// <summary>
    /// Stamps the auditable entities with the current user and time before saving.
    /// </summary>
    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        new DbContextAuditHelper(_currentUserProvider, this).UpdateAuditEntities();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }
}
