using Microsoft.EntityFrameworkCore;
using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Repositories
{
    /// <summary>
    /// Базовый репозиторий сущностей над контекстом базы данных
    /// </summary>
    public class BaseRepository<TEntity> : IBaseRepository<TEntity> where TEntity : class, IBaseEntity
    {
        protected readonly DbContext _context;

        public BaseRepository(IDbContext context)
        {
            _context = context.DbContext;
        }

        protected DbSet<TEntity> Entities => _context.Set<TEntity>();

        public async Task<TEntity?> GetById(Guid id)
        {
            return await Entities.FindAsync(id);
        }

        public async Task<IEnumerable<TEntity>> GetAll()
        {
            return await Entities.ToListAsync();
        }

        public async Task<TEntity> Add(TEntity entity)
        {
            Entities.Add(entity);
            await _context.SaveChangesAsync();
            return entity;
        }

        public async Task AddRange(IEnumerable<TEntity> entities)
        {
            Entities.AddRange(entities);
            await _context.SaveChangesAsync();
        }

        public async Task<TEntity?> Update(Guid id, TEntity entity)
        {
            var existing = await Entities.FindAsync(id);
            if (existing == null)
                return null;

            _context.Entry(existing).CurrentValues.SetValues(entity);
            await _context.SaveChangesAsync();
            return existing;
        }

        public async Task Delete(Guid id)
        {
            var entity = await Entities.FindAsync(id);
            if (entity == null)
                return;

            Entities.Remove(entity);
            await _context.SaveChangesAsync();
        }

        public async Task<bool> Exists(Guid id)
        {
            return await Entities.AnyAsync(e => e.Id == id);
        }

        public IQueryable<TEntity> GetQueryable()
        {
            return Entities;
        }
    }
}
