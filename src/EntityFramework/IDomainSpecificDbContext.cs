/*
 * Minimal disposable context surface: the EF Core database facade and an asynchronous save that
 * returns the number of entries written.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace AppFrm.Core.EntityFramework;

public interface IDomainSpecificDbContext : IDisposable
{
    DatabaseFacade Database { get; }

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
