using Microsoft.Extensions.DependencyInjection;
using Mitevex.ResourceManagement.Abstractions.Providers;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Providers;

namespace Mitevex.ResourceManagement.Tests;

public class RegistrationTests
{
    [Fact]
    public void AddDomainResolvesServicesAndProviders()
    {
        var services = TestHost.Scope();

        Assert.NotNull(services.GetRequiredService<IAuthService>());
        Assert.NotNull(services.GetRequiredService<ITokenService>());
        Assert.NotNull(services.GetRequiredService<ITenantService>());
        Assert.NotNull(services.GetRequiredService<IAuthorizationService>());
        Assert.NotNull(services.GetRequiredService<IUserService>());
        var factory = services.GetRequiredService<IExternalIdentityProviderFactory>();
        Assert.IsType<CryptoProIdentityProvider>(factory.GetProvider(services, "CryptoPro"));
        Assert.IsType<ResourceManagementIdentityProvider>(factory.GetProvider(services, "Mitevex"));
    }

    [Fact]
    public void UnknownProviderTypeIsRefused()
    {
        var factory = new ExternalIdentityProviderFactory();
        using var provider = new ServiceCollection().BuildServiceProvider();

        Assert.Throws<ArgumentException>(() => factory.GetProvider(provider, "ldap"));
    }
}
