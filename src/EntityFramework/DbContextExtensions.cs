using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace AppFrm.Core.EntityFramework;

public static class DbContextExtensions
{
    /// <summary>
    /// Ez egy ketszeresen is generikus metódus. Egyszer a DbContext, másszor az entityType miatt.
    /// Ezzel a metódussal ugyenaz érhető el, mintha Entity Framework esetében a Set paraméter nélküli metódusával készítenénk el lekérdezéseket.
    /// </summary>
    /// <typeparam name="TDbContext"></typeparam>
    /// <param name="dbContext"></param>
    /// <param name="entityType"></param>
    /// <returns></returns>
    public static IQueryable<object> Set<TDbContext>(this TDbContext dbContext, Type entityType) where TDbContext : DbContext
    {
        // Looks up the parameterless Set on the runtime type; the cast below fails if entityType
        // is a value type, since IQueryable<T> is covariant only over reference types.
        var setMethod = dbContext.GetType().GetMethod("Set", Type.EmptyTypes);
        var genericSetMethod = setMethod.MakeGenericMethod(entityType);

   
        // Invoke returns an IQueryable<entityType>, which is seen as IQueryable<object> through
        // covariance; no query runs until it is enumerated.
        return (IQueryable<object>)genericSetMethod.Invoke(dbContext, null);
    }
}
