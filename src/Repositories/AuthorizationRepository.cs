using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Mitevex.ContractApiResponse.Library;
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Repositories
{
    /// <summary>
    /// Роли пользователей и разрешения ролей в пределах тенанта
    /// </summary>
    public class AuthorizationRepository : IAuthorizationRepository
    {
        private readonly DbContext _context;

        public AuthorizationRepository(IDbContext context)
        {
            _context = context.DbContext;
        }

        private DbSet<IdentityUserRole<Guid>> UserRoles => _context.Set<IdentityUserRole<Guid>>();

        private IQueryable<Role> TenantRoles(Guid tenantId) => _context.Set<Role>().Where(r => r.TenantId == tenantId);

        private IQueryable<Role> RolesOfUser(Guid userId, Guid tenantId) =>
            TenantRoles(tenantId).Where(r => UserRoles.Any(ur => ur.UserId == userId && ur.RoleId == r.Id));

        private IQueryable<Permission> PermissionsOf(IQueryable<Role> roles, Guid tenantId) =>
            roles.SelectMany(r => r.Permissions).Where(p => p.TenantId == tenantId);

        private Task<Role?> GetRoleWithPermissions(Guid roleId, Guid tenantId) =>
            TenantRoles(tenantId).Include(r => r.Permissions).FirstOrDefaultAsync(r => r.Id == roleId);

        public async Task<List<Permission>> GetPermissionsForUser(Guid userId, Guid tenantId)
        {
            return await PermissionsOf(RolesOfUser(userId, tenantId), tenantId).Distinct().ToListAsync();
        }

        public async Task<List<Guid>> GetRoleIdsForUser(Guid userId, Guid tenantId)
        {
            return await RolesOfUser(userId, tenantId).Select(r => r.Id).ToListAsync();
        }

        public async Task<List<Permission>> GetPermissionsForRole(Guid roleId, Guid tenantId)
        {
            return await PermissionsOf(TenantRoles(tenantId).Where(r => r.Id == roleId), tenantId).ToListAsync();
        }

        public async Task<List<string>> GetPermissionNamesForRole(Guid roleId, Guid tenantId)
        {
            return await PermissionsOf(TenantRoles(tenantId).Where(r => r.Id == roleId), tenantId).Select(p => p.Name).ToListAsync();
        }

        public async Task<bool> UserHasPermission(Guid userId, string permission, Guid tenantId)
        {
            return await PermissionsOf(RolesOfUser(userId, tenantId), tenantId).AnyAsync(p => p.Name == permission);
        }

        public async Task<bool> UserHasRole(Guid userId, string role, Guid tenantId)
        {
            return await RolesOfUser(userId, tenantId).AnyAsync(r => r.Name == role);
        }

        public async Task AssignRoleToUser(Guid userId, Guid roleId, Guid tenantId)
        {
            var role = await GetRoleById(roleId, tenantId);
            var userInTenant = await _context.Set<User>().AnyAsync(u => u.Id == userId && u.TenantId == tenantId);
            if (role == null || !userInTenant)
                throw new NotFoundException($"Роль {roleId} или пользователь {userId} не найдены в тенанте {tenantId}");

            if (await UserRoles.AnyAsync(ur => ur.UserId == userId && ur.RoleId == roleId))
                return;

            UserRoles.Add(new IdentityUserRole<Guid> { UserId = userId, RoleId = roleId });
            await _context.SaveChangesAsync();
        }

        public async Task RemoveRoleFromUser(Guid userId, Guid roleId, Guid tenantId)
        {
            var userRole = await UserRoles.FirstOrDefaultAsync(ur => ur.UserId == userId && ur.RoleId == roleId
                && TenantRoles(tenantId).Any(r => r.Id == roleId));
            if (userRole == null)
                return;

            UserRoles.Remove(userRole);
            await _context.SaveChangesAsync();
        }

        public async Task AssignPermissionToRole(Guid roleId, Guid permissionId, Guid tenantId)
        {
            var role = await GetRoleWithPermissions(roleId, tenantId);
            var permission = await _context.Set<Permission>().FirstOrDefaultAsync(p => p.Id == permissionId && p.TenantId == tenantId);
            if (role == null || permission == null)
                throw new NotFoundException($"Роль {roleId} или разрешение {permissionId} не найдены в тенанте {tenantId}");

            if (role.Permissions.Contains(permission))
                return;

            role.Permissions.Add(permission);
            await _context.SaveChangesAsync();
        }

        public async Task RemovePermissionFromRole(Guid roleId, Guid permissionId, Guid tenantId)
        {
            var role = await GetRoleWithPermissions(roleId, tenantId);
            var permission = role?.Permissions.FirstOrDefault(p => p.Id == permissionId);
            if (permission == null)
                return;

            role!.Permissions.Remove(permission);
            await _context.SaveChangesAsync();
        }

        public async Task<Role?> GetRoleByName(string roleName, Guid tenantId)
        {
            return await TenantRoles(tenantId).FirstOrDefaultAsync(r => r.Name == roleName);
        }

        public async Task<Role?> GetRoleById(Guid roleId, Guid tenantId)
        {
            return await TenantRoles(tenantId).FirstOrDefaultAsync(r => r.Id == roleId);
        }

        public async Task<Permission?> GetPermissionByName(string permissionName, Guid tenantId)
        {
            return await _context.Set<Permission>().FirstOrDefaultAsync(p => p.Name == permissionName && p.TenantId == tenantId);
        }
    }
}
