/*
 * Stamps creation and update metadata on tracked IAuditableEntity instances. Added entities get
 * creation and update date and user. For modified entities the creation columns are marked
 * unmodified, so an update cannot overwrite them, and only the update fields are set. Times are
 * UTC and the user id comes from the current user provider, and the stamps only take effect if
 * this runs before the context saves.
 */
using AppFrm.Core.User;
using Microsoft.EntityFrameworkCore;

namespace AppFrm.Core.Auditing;

public class DbContextAuditHelper
{
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly DbContext _dbContext;

    public DbContextAuditHelper(ICurrentUserProvider currentUserProvider, DbContext dbContext)
    {
        _currentUserProvider = currentUserProvider;
        _dbContext = dbContext;
    }

    public void UpdateAuditEntities()
    {
        // The query is lazy and runs when the loop enumerates it, and only entries that are added
        // or modified at that moment are stamped.
        var entries = _dbContext.ChangeTracker.Entries()
            .Where(x => (x.Entity is IAuditableEntity &&
                         (x.State == EntityState.Added || x.State == EntityState.Modified)));
        foreach (var entry in entries)
        {
            var entity = (IAuditableEntity)entry.Entity;
            // The time is taken per entity, so an added entity gets equal created and updated
            // times, while different entities in one call may differ slightly.
            DateTime now = DateTime.UtcNow;

            if (entry.State == EntityState.Added)
            {
                entity.CreatedDate = now;
                entity.CreatedBy = _currentUserProvider.UserId;
            }
            else
            {
                // This keeps whatever values the entity holds in these properties from being
                // written to the database on update.
                _dbContext.Entry(entity).Property(x => x.CreatedBy).IsModified = false;
                _dbContext.Entry(entity).Property(x => x.CreatedDate).IsModified = false;
            }

            entity.UpdatedDate = now;
            entity.UpdatedBy = _currentUserProvider.UserId;
        }
    }
}
