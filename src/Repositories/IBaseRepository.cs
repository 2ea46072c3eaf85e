using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Repositories
{
    /// <summary>
    /// Generic Guid-keyed create, read, update and delete contract for entity classes implementing
    /// IBaseEntity; GetById and Update return nullable entities, and GetQueryable exposes a query
    /// for composing filters.
    /// </summary>
    public interface IBaseRepository<TEntity> where TEntity: class, IBaseEntity
    {
        Task<TEntity?> GetById(Guid id);
        Task<IEnumerable<TEntity>> GetAll();
        Task<TEntity> Add(TEntity entity);
        Task AddRange(IEnumerable<TEntity> entities);
        Task<TEntity?> Update(Guid id, TEntity entity);
        Task Delete(Guid id);
        Task<bool> Exists(Guid id);
        IQueryable<TEntity> GetQueryable();
    }
}
