using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Mitevex.ContractApiResponse.Library;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Tests;

public class AuthorizationTests
{
    [Fact]
    public async Task RoleIsAssignedSeenByBothServicesAndRemoved()
    {
        var services = TestHost.Scope();
        var authorization = services.GetRequiredService<IAuthorizationService>();
        var tenant = await services.CreateTenant();
        var user = await services.CreateUser(tenant.Id);
        var role = await services.CreateRole(tenant.Id);

        await authorization.AssignRoleToUser(user.Id, role.Id, tenant.Id);
        Assert.Equal([role.Name!], await authorization.GetUserRoles(user.Id, tenant.Id));
        Assert.Equal([role.Name!], await services.GetRequiredService<IUserService>().GetUserRoles(user.Id));
        Assert.True(await authorization.UserHasRole(user.Id, role.Name!, tenant.Id));

        await authorization.RemoveRoleFromUser(user.Id, role.Id, tenant.Id);
        Assert.Empty(await authorization.GetUserRoles(user.Id, tenant.Id));
        Assert.False(await authorization.UserHasRole(user.Id, role.Name!, tenant.Id));
    }

    [Fact]
    public async Task PermissionReachesTheUserThroughTheRoleAndIsTakenAway()
    {
        var services = TestHost.Scope();
        var authorization = services.GetRequiredService<IAuthorizationService>();
        var tenant = await services.CreateTenant();
        var user = await services.CreateUser(tenant.Id);
        var role = await services.CreateRole(tenant.Id);
        var otherRole = await services.CreateRole(tenant.Id);
        var permission = await services.CreatePermission(tenant.Id);
        await authorization.AssignRoleToUser(user.Id, role.Id, tenant.Id);
        await authorization.AssignRoleToUser(user.Id, otherRole.Id, tenant.Id);
        await authorization.AssignPermissionToRole(role.Id, permission.Id, tenant.Id);
        await authorization.AssignPermissionToRole(otherRole.Id, permission.Id, tenant.Id);

        Assert.Equal([permission.Id], (await authorization.GetPermissionsForRole(role.Id, tenant.Id)).Select(p => p.Id));
        Assert.Equal([permission.Name], await authorization.GetUserPermissions(user.Id, tenant.Id));
        Assert.True(await authorization.UserHasPermission(user.Id, permission.Name, tenant.Id));

        await authorization.RemovePermissionFromRole(role.Id, permission.Id, tenant.Id);
        await authorization.RemovePermissionFromRole(otherRole.Id, permission.Id, tenant.Id);
        Assert.Empty(await authorization.GetPermissionsForRole(role.Id, tenant.Id));
        Assert.False(await TestHost.Scope().GetRequiredService<IAuthorizationService>().UserHasPermission(user.Id, permission.Name, tenant.Id));
    }

    [Fact]
    public async Task RolesAndPermissionsOfAnotherTenantAreNeitherSeenNorChanged()
    {
        var services = TestHost.Scope();
        var authorization = services.GetRequiredService<IAuthorizationService>();
        var tenant = await services.CreateTenant();
        var other = await services.CreateTenant();
        var user = await services.CreateUser(tenant.Id);
        var foreignRole = await services.CreateRole(other.Id);
        var foreignPermission = await services.CreatePermission(other.Id);
        var role = await services.CreateRole(tenant.Id);
        await services.GetRequiredService<UserManager<User>>().AddToRoleAsync(user, foreignRole.Name!);

        Assert.Empty(await authorization.GetUserRoles(user.Id, tenant.Id));
        Assert.False(await authorization.UserHasRole(user.Id, foreignRole.Name!, tenant.Id));
        await Assert.ThrowsAsync<NotFoundException>(() => authorization.AssignRoleToUser(user.Id, foreignRole.Id, other.Id));
        await Assert.ThrowsAsync<NotFoundException>(() => authorization.AssignPermissionToRole(role.Id, foreignPermission.Id, tenant.Id));
    }
}
