/*
 * Resolves an identity provider from the service container by type key: "cryptopro" and "mitevex"
 * map to the two concrete providers, and any other key throws ArgumentException.
 */
using Microsoft.Extensions.DependencyInjection;
using Mitevex.ResourceManagement.Providers;

namespace Mitevex.ResourceManagement.Abstractions.Providers
{
    public class ExternalIdentityProviderFactory : IExternalIdentityProviderFactory
    {
        public IExternalIdentityProvider GetProvider(IServiceProvider serviceProvider, string providerType)
        {
            // Lowercasing makes the match case-insensitive, so "CryptoPro" and "MITEVEX" both
            // resolve; a null providerType throws before the switch is reached.
            return providerType.ToLower() switch
            {
                "cryptopro" => serviceProvider.GetRequiredService<CryptoProIdentityProvider>(),
                "mitevex" => serviceProvider.GetRequiredService<ResourceManagementIdentityProvider>(),
                _ => throw new ArgumentException($"Неподдерживаемый тип провайдера: {providerType}")
            };
        }
    }
}
