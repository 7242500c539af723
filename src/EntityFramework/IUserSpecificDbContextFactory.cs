/*
 * Creates an EF Core DbContext either for a named database user type or over an existing
 * connection.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;

namespace AppFrm.Core.EntityFramework;

public interface IUserSpecificDbContextFactory<TContext> where TContext : DbContext
{
    TContext CreateDbContext(string userType);

    TContext CreateDbContext(IDbConnection dbConnection);
}
