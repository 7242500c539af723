namespace AppFrm.ApplicationDb.Core;

using Microsoft.EntityFrameworkCore;
using AppFrm.Core.User;

/// <summary>
/// The core tables on SQL Server: EF Core finds a context's migrations by its exact type, so the
/// SQL Server migrations belong to this type and the PostgreSQL ones to CoreDbContext.
/// </summary>
public class SqlServerCoreDbContext : CoreDbContext
{
    public SqlServerCoreDbContext(DbContextOptions<CoreDbContext> options, ICurrentUserProvider currentUserProvider) : base(options, currentUserProvider)
    {
    }
}
