/*
 * Contracts for providers that authenticate by username and password or by an external
 * authorization code within a tenant, returning UserInfo, and for a factory choosing one by type
 * name.
 */
using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Abstractions.Providers
{
    public interface IExternalIdentityProvider
    {
        Task<UserInfo> AuthenticateByCredentials(string username, string password, Guid tenantId);
        Task<UserInfo> AuthenticateByExternalCode(string code, string redirectUri, Guid tenantId);
    }
    
    public interface IExternalIdentityProviderFactory
    {
        IExternalIdentityProvider GetProvider(IServiceProvider serviceProvider, string providerType);
    }
}
