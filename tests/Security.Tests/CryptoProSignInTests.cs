using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Contracts.Models.Requests;
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Tests;

/// <summary>
/// Вход по коду КриптоПро через заглушку конечной точки токенов, запущенную scripts/with-services.sh
/// </summary>
public class CryptoProSignInTests
{
    private const string RedirectUri = "http://127.0.0.1/signin-cryptopro";

    [Fact]
    public async Task FirstSignInCreatesTheUserAndTheNextFindsIt()
    {
        var services = TestHost.Scope();
        var auth = services.GetRequiredService<IAuthService>();
        var tenant = await services.CreateTenant("CryptoPro");
        var login = new LoginRequest { TenantId = tenant.Id, Code = "petrov-" + Guid.NewGuid(), RedirectUri = RedirectUri };

        var first = await auth.AuthenticateAsync(login, "127.0.0.1");
        var stored = await TestHost.Scope().GetRequiredService<UserManager<User>>().FindByNameAsync(login.Code);
        Assert.Equal(stored!.Id, (await auth.IntrospectTokenAsync(new TokenIntrospectionRequest { Token = first.AccessToken })).Id);
        Assert.Equal((tenant.Id, login.Code + "@cryptopro.test"), (stored.TenantId, stored.Email));

        var second = await TestHost.Scope().GetRequiredService<IAuthService>().AuthenticateAsync(login, "127.0.0.1");
        Assert.Equal(stored.Id, (await auth.IntrospectTokenAsync(new TokenIntrospectionRequest { Token = second.AccessToken })).Id);
        Assert.Single(services.GetRequiredService<UserManager<User>>().Users.Where(u => u.TenantId == tenant.Id));

        var refreshed = await auth.RefreshTokensAsync(new TokenRefreshRequest { RefreshToken = second.RefreshToken }, "127.0.0.1");
        Assert.Equal(stored.Id, (await auth.IntrospectTokenAsync(new TokenIntrospectionRequest { Token = refreshed.AccessToken })).Id);
    }

    [Fact]
    public async Task MissingCodeOrRedirectUriGivesNull()
    {
        var services = TestHost.Scope();
        var auth = services.GetRequiredService<IAuthService>();
        var tenant = await services.CreateTenant("CryptoPro");

        Assert.Null(await auth.AuthenticateAsync(new LoginRequest { TenantId = tenant.Id, RedirectUri = RedirectUri }, "127.0.0.1"));
        Assert.Null(await auth.AuthenticateAsync(new LoginRequest { TenantId = tenant.Id, Code = "sidorov" }, "127.0.0.1"));
    }
}
