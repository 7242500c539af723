/*
 * Contract for the core EF Core context: ASP.NET Core Identity users, roles, user claims, role
 * claims and user-role links, plus file download tokens, application migration history, audit logs
 * and maintenance events. It extends the domain-specific context, so it also exposes Database and
 * SaveChangesAsync.
 */
using AppFrm.Core.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace AppFrm.Core.EntityFramework;

public interface ICoreDbContext : IDomainSpecificDbContext
{
    DbSet<FileDownloadToken> FileDownloadTokens { get; set; }

    DbSet<ApplicationRole> Roles { get; set; }

    DbSet<ApplicationUser> Users { get; set; }

    DbSet<IdentityUserClaim<string>> UserClaims { get; set; }

    DbSet<IdentityRoleClaim<string>> RoleClaims { get; set; }

    DbSet<IdentityUserRole<string>> UserRoles { get; set; }

    DbSet<ApplicationMigrationHistoryItem> ApplicationMigrationHistory { get; set; }

    DbSet<AuditLog> AuditLogs { get; set; }

    DbSet<MaintenanceEvent> MaintenanceEvents { get; set; }
}
