/*
 * Declares the sign-in service: login and token refresh both take the caller's IP and yield a
 * LoginResponse, while token introspection yields UserInfo.
 */
using Mitevex.ResourceManagement.Contracts.Models.Requests;
using Mitevex.ResourceManagement.Contracts.Models.Responses;
using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Abstractions.Services
{
    public interface IAuthService
    {
        Task<LoginResponse> AuthenticateAsync(LoginRequest request, string clientIp);
        
        Task<LoginResponse> RefreshTokensAsync(TokenRefreshRequest request, string clientIp);
        
        Task<UserInfo> IntrospectTokenAsync(TokenIntrospectionRequest request);
    }
}
