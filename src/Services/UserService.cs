/*
 * Builds UserInfo objects from ASP.NET Core Identity users and creates or updates those users from
 * external login data. User records come from UserManager, while the roles and permissions in
 * UserInfo come from the authorization service for the user's tenant. Creation adds roles through
 * UserManager and then reloads the user through GetUserById, so the returned roles come from the
 * authorization service. The role and permission list methods return empty lists for unknown users
 * instead of throwing.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Entities;
using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Services;

public class UserService : IUserService
{
    private readonly UserManager<User> _userManager;
    private readonly IAuthorizationService _authorizationService;

    public UserService(UserManager<User> userManager, IAuthorizationService authorizationService)
    {
        _userManager = userManager;
        _authorizationService = authorizationService;
    }

    public async Task<UserInfo?> GetUserByExternalId(string externalId, Guid tenantId)
    {
        // The match needs both the external id and the tenant, so the same external id in another
        // tenant is not found.
        var user = await _userManager.Users.FirstOrDefaultAsync(u => u.ExternalId == externalId && u.TenantId == tenantId);
        // The second lookup by id builds the full UserInfo with roles and permissions.
        return user == null ? null : await GetUserById(user.Id);
    }

    public async Task<UserInfo?> GetUserById(Guid userId)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());
        if (user == null)
            return null;

        // Both lists are scoped to the tenant stored on the user, not to any tenant supplied by
        // the caller.
        var roles = await _authorizationService.GetUserRoles(userId, user.TenantId);
        var permissions = await _authorizationService.GetUserPermissions(userId, user.TenantId);
        
        return new UserInfo
        {
            Id = user.Id,
            Email = user.Email ?? string.Empty,
            Username = user.UserName ?? string.Empty,
            TenantId = user.TenantId,
            Roles = roles,
            Permissions = permissions
        };
    }

    public async Task<UserInfo> CreateUserFromExternal(UserInfo userInfo, string externalId)
    {
        var applicationUser = new User
        {
            UserName = userInfo.Username,
            Email = userInfo.Email,
            TenantId = userInfo.TenantId,
            ExternalId = externalId,
            EmailConfirmed = true
        };
        
        // The user is created without a password and with the email already marked confirmed.
        var result = await _userManager.CreateAsync(applicationUser);
        if (!result.Succeeded)
            throw new InvalidOperationException($"Failed to create user: {string.Join(", ", result.Errors.Select(e => e.Description))}");

        // Добавляем роли пользователю в рамках тенанта
        if (userInfo.Roles.Any())
        {
            // This runs only when there are roles, and if it fails the user created above remains
            // in the store while the exception reports only the role errors.
            var roleResult = await _userManager.AddToRolesAsync(applicationUser, userInfo.Roles);
            if (!roleResult.Succeeded)
                throw new InvalidOperationException($"Failed to assign roles: {string.Join(", ", roleResult.Errors.Select(e => e.Description))}");
        }

        // The user is reloaded so the returned roles and permissions come from the authorization
        // service rather than from the input.
        return await GetUserById(applicationUser.Id) ?? throw new InvalidOperationException("Failed to retrieve created user");
    }

    public async Task UpdateUserFromExternal(Guid userId, Dictionary<string, object> claims)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());
        if (user == null)
            throw new InvalidOperationException("User not found");

        // Обновляем информацию о пользователе из claims
        if (claims.ContainsKey("email") && !string.IsNullOrEmpty(claims["email"].ToString()))
            user.Email = claims["email"].ToString();
            
        // As with email above, a field changes only when its key is present and its value's text
        // is non-empty; other keys are ignored.
        if (claims.ContainsKey("preferred_username") && !string.IsNullOrEmpty(claims["preferred_username"].ToString()))
            user.UserName = claims["preferred_username"].ToString();
            
        var updateResult = await _userManager.UpdateAsync(user);
        if (!updateResult.Succeeded)
            throw new InvalidOperationException($"Failed to update user: {string.Join(", ", updateResult.Errors.Select(e => e.Description))}");
    }

    /// <summary>
    /// Unlike GetUserById, this reads roles from UserManager's role store rather than from the
    /// authorization service.
    /// </summary>
    public async Task<List<string>> GetUserRoles(Guid userId)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());
        if (user == null)
            return new List<string>();
            
        var roles = await _userManager.GetRolesAsync(user);
        return roles.ToList();
    }

    public async Task<List<string>> GetUserPermissions(Guid userId)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());
        if (user == null)
            return new List<string>();
        
        // Permissions use the tenant stored on the user record.
        return await _authorizationService.GetUserPermissions(userId, user.TenantId);
    }
}
