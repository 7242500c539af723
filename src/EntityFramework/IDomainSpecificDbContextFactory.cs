/*
 * Creates a domain-specific context either for a database user type, "Default" when none is given,
 * or over an existing connection, and reports which EF Core provider is used.
 */
using System.Data;

namespace AppFrm.Core.EntityFramework;

public interface IDomainSpecificDbContextFactory<TDomainSpecificDbContext> where TDomainSpecificDbContext : IDomainSpecificDbContext
{
    TDomainSpecificDbContext CreateDbContext(string userType = "Default");

    TDomainSpecificDbContext CreateDbContext(IDbConnection dbConnection);

    EfCoreProvider EfCoreProvider { get; }
}
