/*
 * Registers the login providers, services and repositories with the dependency injection
 * container, each as scoped, so there is one instance per scope. Within a request, TokenService
 * and UserService therefore share one authorization service, and the repositories share one
 * database context.
 */
using Microsoft.Extensions.DependencyInjection;
using Mitevex.ResourceManagement.Abstractions.Providers;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Providers;
using Mitevex.ResourceManagement.Repositories;
using Mitevex.ResourceManagement.Services;

namespace Mitevex.ResourceManagement;

public static class Entry
{
    public static IServiceCollection AddDomain(this IServiceCollection serviceCollection)
    {
        // The two providers are registered under their concrete types, so they can be requested by
        // class from the service provider that AuthService passes to the factory.
        serviceCollection.AddScoped<CryptoProIdentityProvider>();
        serviceCollection.AddScoped<ResourceManagementIdentityProvider>();
        
        serviceCollection.AddScoped<IExternalIdentityProviderFactory, ExternalIdentityProviderFactory>();
        
        serviceCollection.AddScoped<IUserService, UserService>();
        serviceCollection.AddScoped<IAuthService, AuthService>();
        serviceCollection.AddScoped<IAuthorizationService, AuthorizationService>();
        serviceCollection.AddScoped<ITenantService, TenantService>();
        serviceCollection.AddScoped<ITokenService, TokenService>();

        // IDbContext resolves to the SecurityDbContext instance of the current scope, and
        // GetRequiredService throws if SecurityDbContext is not registered in the container.
        serviceCollection.AddScoped<IDbContext>(sp => sp.GetRequiredService<SecurityDbContext>());
        // The open generic registration supplies BaseRepository<T> for any requested
        // IBaseRepository<T>.
        serviceCollection.AddScoped(typeof(IBaseRepository<>), typeof(BaseRepository<>));
        serviceCollection.AddScoped<ITenantRepository, TenantRepository>();
        serviceCollection.AddScoped<IAuthorizationRepository, AuthorizationRepository>();
        serviceCollection.AddScoped<IRefreshTokenRepository, RefreshTokenRepository>();

        return serviceCollection;
    }
}
