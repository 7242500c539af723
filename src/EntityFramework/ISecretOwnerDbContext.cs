/*
 * Context that adds a set of stored secrets to the shared context surface.
 */
using AppFrm.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace AppFrm.Core.EntityFramework;

public interface ISecretOwnerDbContext : IDomainSpecificDbContext
{
    DbSet<SecretOwnerSecret> Secrets { get; set; }
}
