using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Contracts.Models.Requests;
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Tests;

public class SignInTests
{
    private static async Task<(IServiceProvider Services, User User, Role Role, Permission Permission)> UserWithRole()
    {
        var services = TestHost.Scope();
        var authorization = services.GetRequiredService<IAuthorizationService>();
        var tenant = await services.CreateTenant();
        var user = await services.CreateUser(tenant.Id);
        var role = await services.CreateRole(tenant.Id);
        var permission = await services.CreatePermission(tenant.Id);
        await authorization.AssignRoleToUser(user.Id, role.Id, tenant.Id);
        await authorization.AssignPermissionToRole(role.Id, permission.Id, tenant.Id);
        return (services, user, role, permission);
    }

    private static LoginRequest Login(User user, string? password = TestHost.Password) =>
        new() { TenantId = user.TenantId, Username = user.UserName, Password = password };

    [Fact]
    public async Task PasswordSignInIssuesTokensWithRolesAndPermissions()
    {
        var (services, user, role, permission) = await UserWithRole();

        var response = await services.GetRequiredService<IAuthService>().AuthenticateAsync(Login(user), "10.0.0.7");

        var jwt = new JwtSecurityTokenHandler().ReadJwtToken(response.AccessToken);
        Assert.Contains(jwt.Claims, c => c.Type == ClaimTypes.NameIdentifier && c.Value == user.Id.ToString());
        Assert.Contains(jwt.Claims, c => c.Type == ClaimTypes.Role && c.Value == role.Name);
        Assert.Contains(jwt.Claims, c => c.Type == "permission" && c.Value == permission.Name);
        var stored = await services.GetRequiredService<IRefreshTokenRepository>().GetByToken(response.RefreshToken);
        Assert.Equal(("10.0.0.7", user.UserName, user.Id), (stored!.RequestedFromIp, stored.Subject, stored.UserId));
        var reloaded = await TestHost.Scope().GetRequiredService<UserManager<User>>().FindByIdAsync(user.Id.ToString());
        Assert.NotNull(reloaded!.LastLoginAt);
    }

    [Fact]
    public async Task BadCredentialsAndUnknownProvidersGiveNull()
    {
        var (services, user, _, _) = await UserWithRole();
        var auth = services.GetRequiredService<IAuthService>();
        var otherTenant = await services.CreateTenant();
        var unknownProviderTenant = await services.CreateTenant("ldap");

        Assert.Null(await auth.AuthenticateAsync(Login(user, "Wr0ngPassword!"), "127.0.0.1"));
        Assert.Null(await auth.AuthenticateAsync(Login(user, ""), "127.0.0.1"));
        Assert.Null(await auth.AuthenticateAsync(new LoginRequest { TenantId = otherTenant.Id, Username = user.UserName, Password = TestHost.Password }, "127.0.0.1"));
        Assert.Null(await auth.AuthenticateAsync(new LoginRequest { TenantId = unknownProviderTenant.Id, Username = user.UserName, Password = TestHost.Password }, "127.0.0.1"));
    }

    [Fact]
    public async Task RepeatedWrongPasswordsLockTheAccount()
    {
        var (services, user, _, _) = await UserWithRole();
        var auth = services.GetRequiredService<IAuthService>();

        for (var attempt = 0; attempt < 5; attempt++)
            Assert.Null(await auth.AuthenticateAsync(Login(user, "Wr0ngPassword!"), "127.0.0.1"));

        Assert.Null(await auth.AuthenticateAsync(Login(user), "127.0.0.1"));
    }

    [Fact]
    public async Task RefreshGivesANewPairOnceAndNotAfterRevocation()
    {
        var (services, user, _, _) = await UserWithRole();
        var auth = services.GetRequiredService<IAuthService>();
        var first = await auth.AuthenticateAsync(Login(user), "127.0.0.1");

        var second = await auth.RefreshTokensAsync(new TokenRefreshRequest { RefreshToken = first.RefreshToken }, "127.0.0.1");
        Assert.Equal(user.Id, (await auth.IntrospectTokenAsync(new TokenIntrospectionRequest { Token = second.AccessToken })).Id);
        Assert.NotEqual(first.RefreshToken, second.RefreshToken);
        Assert.Null(await auth.RefreshTokensAsync(new TokenRefreshRequest { RefreshToken = first.RefreshToken }, "127.0.0.1"));

        await services.GetRequiredService<ITokenService>().RevokeRefreshToken(second.RefreshToken);
        Assert.Null(await auth.RefreshTokensAsync(new TokenRefreshRequest { RefreshToken = second.RefreshToken }, "127.0.0.1"));
        Assert.Null(await auth.RefreshTokensAsync(new TokenRefreshRequest { RefreshToken = "unknown" }, "127.0.0.1"));
    }

    [Fact]
    public async Task IntrospectionKeepsOnlyWhatTheUserStillHolds()
    {
        var (services, user, role, permission) = await UserWithRole();
        var auth = services.GetRequiredService<IAuthService>();
        var token = (await auth.AuthenticateAsync(Login(user), "127.0.0.1")).AccessToken;

        var info = await auth.IntrospectTokenAsync(new TokenIntrospectionRequest { Token = token });
        Assert.Equal((user.Id, user.TenantId), (info.Id, info.TenantId));
        Assert.Equal([role.Name!], info.Roles);
        Assert.Equal([permission.Name], info.Permissions);

        await services.GetRequiredService<IAuthorizationService>().RemoveRoleFromUser(user.Id, role.Id, user.TenantId);
        info = await auth.IntrospectTokenAsync(new TokenIntrospectionRequest { Token = token });
        Assert.Empty(info.Roles);
        Assert.Empty(info.Permissions);
    }

    [Fact]
    public async Task TamperedOrForeignTokensAreRejected()
    {
        var (services, user, _, _) = await UserWithRole();
        var tokens = services.GetRequiredService<ITokenService>();
        var token = (await services.GetRequiredService<IAuthService>().AuthenticateAsync(Login(user), "127.0.0.1")).AccessToken;
        var parts = token.Split('.');
        var tampered = parts[0] + "." + parts[1].Replace(parts[1][^2], parts[1][^2] == 'A' ? 'B' : 'A') + "." + parts[2];
        using var foreignHost = TestHost.Build("another-signing-key-of-at-least-32-bytes!!");
        var foreign = foreignHost.CreateScope().ServiceProvider.GetRequiredService<ITokenService>()
            .GenerateAccessToken(new Domain.Models.UserInfo { Id = user.Id, TenantId = user.TenantId, Email = "", Username = "" });

        Assert.True(await tokens.IsTokenValid(token));
        Assert.Null(await tokens.ValidateToken(tampered));
        Assert.Null(await tokens.ValidateToken(foreign));
    }
}
