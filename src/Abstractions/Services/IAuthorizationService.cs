/*
 * Declares tenant-scoped role and permission operations: reading a user's role and permission
 * names, checking for a single one, linking or unlinking users and roles, and linking or unlinking
 * roles and permissions. Every method takes a tenant id alongside the user or role id, and
 * permissions are only assigned to roles, not to users.
 */
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Abstractions.Services
{
    public interface IAuthorizationService
    {
        Task<List<string>> GetUserPermissions(Guid userId, Guid tenantId);
        
        Task<List<string>> GetUserRoles(Guid userId, Guid tenantId);
        
        Task<bool> UserHasPermission(Guid userId, string permission, Guid tenantId);
        
        Task<bool> UserHasRole(Guid userId, string role, Guid tenantId);

        Task AssignRoleToUser(Guid userId, Guid roleId, Guid tenantId);
        
        Task RemoveRoleFromUser(Guid userId, Guid roleId, Guid tenantId);
        
        Task<List<Permission>> GetPermissionsForRole(Guid roleId, Guid tenantId);
        
        Task AssignPermissionToRole(Guid roleId, Guid permissionId, Guid tenantId);
        
        Task RemovePermissionFromRole(Guid roleId, Guid permissionId, Guid tenantId);
    }
}
