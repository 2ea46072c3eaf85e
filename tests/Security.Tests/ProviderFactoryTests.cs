using Microsoft.Extensions.DependencyInjection;
using Mitevex.ResourceManagement.Abstractions.Providers;
using Xunit;

namespace Mitevex.ResourceManagement.Tests;

public class ProviderFactoryTests
{
    [Fact]
    public void UnknownProviderTypeIsRefused()
    {
        var factory = new ExternalIdentityProviderFactory();
        using var provider = new ServiceCollection().BuildServiceProvider();

        Assert.Throws<ArgumentException>(() => factory.GetProvider(provider, "ldap"));
    }
}
