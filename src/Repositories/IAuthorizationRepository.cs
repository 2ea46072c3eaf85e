/*
 * Declares tenant-scoped data access for roles and permissions: a user's permissions and role ids,
 * a role's permissions as entities or as names, single role or permission checks by string, adding
 * and removing user-role and role-permission links, and lookups of roles and permissions by name
 * or id. Each method takes a tenant id.
 */
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Repositories
{
    public interface IAuthorizationRepository
    {
        Task<List<Permission>> GetPermissionsForUser(Guid userId, Guid tenantId);
        
        Task<List<Guid>> GetRoleIdsForUser(Guid userId, Guid tenantId);
        
        Task<List<Permission>> GetPermissionsForRole(Guid roleId, Guid tenantId);
        
        Task<List<string>> GetPermissionNamesForRole(Guid roleId, Guid tenantId);
        
        Task<bool> UserHasPermission(Guid userId, string permission, Guid tenantId);
        
        Task<bool> UserHasRole(Guid userId, string role, Guid tenantId);
        
        Task AssignRoleToUser(Guid userId, Guid roleId, Guid tenantId);
        
        Task RemoveRoleFromUser(Guid userId, Guid roleId, Guid tenantId);
        
        Task AssignPermissionToRole(Guid roleId, Guid permissionId, Guid tenantId);
        
        Task RemovePermissionFromRole(Guid roleId, Guid permissionId, Guid tenantId);
        
        Task<Role?> GetRoleByName(string roleName, Guid tenantId);
        
        Task<Role?> GetRoleById(Guid roleId, Guid tenantId);
        
        Task<Permission?> GetPermissionByName(string permissionName, Guid tenantId);
    }
}
