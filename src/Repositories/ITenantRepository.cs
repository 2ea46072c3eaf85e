/*
 * Tenant repository adding lookup by name to the generic Guid-keyed operations.
 */
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Repositories
{
    public interface ITenantRepository : IBaseRepository<Tenant>
    {
        Task<Tenant?> GetByName(string name);
    }

}
