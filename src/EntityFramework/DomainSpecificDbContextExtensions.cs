using System;
using System.Linq;

namespace AppFrm.Core.EntityFramework;

public static class DomainSpecificDbContextExtensions
{
    /// <summary>
    /// Same reflection as the DbContext version, but for IDomainSpecificDbContext; the runtime type
    /// must have a public parameterless generic Set method.
    /// </summary>
    public static IQueryable<object> Set<TDbContext>(this TDbContext dbContext, Type entityType) where TDbContext : IDomainSpecificDbContext
    {
        var setMethod = dbContext.GetType().GetMethod("Set", Type.EmptyTypes);
        var genericSetMethod = setMethod.MakeGenericMethod(entityType);

        return (IQueryable<object>)genericSetMethod.Invoke(dbContext, null);
    }
}
