/*
 * Exposes an Entity Framework Core DbContext through a single property.
 */
using Microsoft.EntityFrameworkCore;

namespace Mitevex.ResourceManagement.Repositories
{
    public interface IDbContext
    {
        DbContext DbContext { get; }
    }
}
