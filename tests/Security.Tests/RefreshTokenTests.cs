using Microsoft.Extensions.DependencyInjection;
using Mitevex.ResourceManagement.Abstractions.Services;

namespace Mitevex.ResourceManagement.Tests;

public class RefreshTokenTests
{
    [Fact]
    public async Task RevokedTokensAreNoLongerValid()
    {
        var services = TestHost.Scope();
        var tokens = services.GetRequiredService<ITokenService>();
        var tenant = await services.CreateTenant();
        var user = await services.CreateUser(tenant.Id);
        var first = await tokens.GenerateRefreshToken(user.Id, tenant.Id);
        var second = await tokens.GenerateRefreshToken(user.Id, tenant.Id);
        var third = await tokens.GenerateRefreshToken(user.Id, tenant.Id);
        Assert.True(await tokens.IsRefreshTokenValid(first));

        await tokens.RevokeRefreshToken(first);
        Assert.False(await tokens.IsRefreshTokenValid(first));
        Assert.True(await tokens.IsRefreshTokenValid(second));

        await tokens.RevokeAllUserRefreshTokens(user.Id);
        Assert.False(await tokens.IsRefreshTokenValid(second));
        Assert.False(await tokens.IsRefreshTokenValid(third));
    }
}
