/*
 * Abstracts Entity Framework's Entry lookup, through which callers reach an entity's tracked
 * state.
 */
using System.Data.Entity.Infrastructure;

namespace VELTADEX.UTL.Interfaces
{
    public interface IDbContext
    {
        #region Methods

        DbEntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;

        #endregion Methods
    }
}
