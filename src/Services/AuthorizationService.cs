/*
 * Reads and changes the roles and permissions a user holds within a tenant, passing each call to
 * the authorization repository. Every operation takes a tenant id, so the same user or role id is
 * always looked up within one tenant. Only the role and permission lookups reshape the
 * repository's data, turning entities into name lists.
 */
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Entities;
using Mitevex.ResourceManagement.Repositories;

namespace Mitevex.ResourceManagement.Services;

public class AuthorizationService : IAuthorizationService
{
    private IAuthorizationRepository _repository;
    
    public AuthorizationService(IAuthorizationRepository repository)
    {
        _repository = repository;
    }

    public async Task<List<string>> GetUserPermissions(Guid userId, Guid tenantId)
    {
        var permissions = await _repository.GetPermissionsForUser(userId, tenantId);
        // Only names are returned; the permission entities from the repository are reduced to
        // their Name values.
        return permissions.Select(p => p.Name).ToList();
    }

    public async Task<List<string>> GetUserRoles(Guid userId, Guid tenantId)
    {
        var roleIds = await _repository.GetRoleIdsForUser(userId, tenantId);
        var roleNames = new List<string>();

        // Each role id costs one repository call, and ids whose role is not found in the tenant
        // are skipped, so the result can be shorter than the id list.
        foreach (var roleId in roleIds)
        {
            var role = await _repository.GetRoleById(roleId, tenantId);
            if (role != null)
            {
                roleNames.Add(role.Name);
            }
        }

        return roleNames;
    }

    public async Task<bool> UserHasPermission(Guid userId, string permission, Guid tenantId)
    {
        return await _repository.UserHasPermission(userId, permission, tenantId);
    }

    public async Task<bool> UserHasRole(Guid userId, string role, Guid tenantId)
    {
        return await _repository.UserHasRole(userId, role, tenantId);
    }

    public async Task AssignRoleToUser(Guid userId, Guid roleId, Guid tenantId)
    {
        await _repository.AssignRoleToUser(userId, roleId, tenantId);
    }

    public async Task RemoveRoleFromUser(Guid userId, Guid roleId, Guid tenantId)
    {
        await _repository.RemoveRoleFromUser(userId, roleId, tenantId);
    }
    
    /// <summary>
    /// Unlike GetUserPermissions, this returns the full Permission entities rather than names.
    /// </summary>
    public async Task<List<Permission>> GetPermissionsForRole(Guid roleId, Guid tenantId)
    {
        return await _repository.GetPermissionsForRole(roleId, tenantId);
    }
    
    public async Task AssignPermissionToRole(Guid roleId, Guid permissionId, Guid tenantId)
    {
        await _repository.AssignPermissionToRole(roleId, permissionId, tenantId);
    }

    public async Task RemovePermissionFromRole(Guid roleId, Guid permissionId, Guid tenantId)
    {
        await _repository.RemovePermissionFromRole(roleId, permissionId, tenantId);
    }
    
}
