/*
 * Logs users in through the identity provider configured for their tenant, exchanges refresh
 * tokens for new token pairs, and turns an access token back into user info. On login the tenant
 * service supplies the provider name, the factory resolves that provider, the provider checks the
 * code or the credentials, and the token service issues a signed access token plus a stored
 * refresh token. Refresh checks the presented token, marks it used, reloads its record and the
 * user, and issues a fresh pair. Expected failures come back as null with an error log entry
 * rather than as exceptions.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Mitevex.ResourceManagement.Abstractions.Providers;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Contracts.Models.Requests;
using Mitevex.ResourceManagement.Contracts.Models.Responses;
using Mitevex.ResourceManagement.Domain.Models;
using Mitevex.ResourceManagement.Options;

namespace Mitevex.ResourceManagement.Services;

public class AuthService : IAuthService
{
    /// <summary>
    /// Only AccessTokenExpirationMinutes is read here, to fill ExpiresIn in each response.
    /// </summary>
    private readonly TokenConfiguration _tokenConfig;
    private readonly IExternalIdentityProviderFactory _providerFactory;
    private readonly ITokenService _tokenService;
    private readonly ITenantService _tenantService;
    private readonly IUserService _userService;
    private readonly IRefreshTokenRepository _refreshTokenRepository;
    /// <summary>
    /// Handed to the provider factory on every login, together with the tenant's provider name.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<AuthService> _logger;

    public AuthService(IOptions<TokenConfiguration> config, 
        IExternalIdentityProviderFactory providerFactory,
        ITokenService tokenService, ITenantService tenantService,
        IUserService userService, IServiceProvider serviceProvider,
        IRefreshTokenRepository refreshTokenRepository,
        ILogger<AuthService> logger)
    {
        _tokenConfig = config.Value;
        _providerFactory = providerFactory;
        _tokenService = tokenService;
        _tenantService = tenantService;
        _userService = userService;
        _serviceProvider = serviceProvider;
        _refreshTokenRepository = refreshTokenRepository;
        _logger = logger;
    }

    /// <summary>
    /// Returns null when the provider raises UnauthorizedAccessException or when validation raises
    /// ArgumentException; exceptions of other types propagate to the caller.
    /// </summary>
    public async Task<LoginResponse> AuthenticateAsync(LoginRequest request, string clientIp)
    {
        try
        {
            // Получаем провайдер для тенанта
            var authProvider = await _tenantService.GetDefaultAuthProvider(request.TenantId);
            // The provider is resolved before its name is checked below, so the factory is called
            // even for names this method then rejects.
            var provider = _providerFactory.GetProvider(_serviceProvider, authProvider);

            UserInfo userInfo;
            
            // Аутентификация в зависимости от типа провайдера
            if (authProvider.Equals("cryptopro", StringComparison.OrdinalIgnoreCase))
            {
                // Both checks throw ArgumentException, which the catch below turns into a logged
                // null result.
                if (string.IsNullOrEmpty(request.Code))
                    throw new ArgumentException("Код необходим для аутентификации КриптоПро");
                if (string.IsNullOrEmpty(request.RedirectUri))
                    throw new ArgumentException("URI перенаправления необходим для аутентификации КриптоПро");
                
                userInfo = await provider.AuthenticateByExternalCode(request.Code, request.RedirectUri, request.TenantId);
            }
            else if (authProvider.Equals("mitevex", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(request.Username) || string.IsNullOrEmpty(request.Password))
                    throw new ArgumentException("Имя пользователя и пароль необходимы для аутентификации");
                
                userInfo = await provider.AuthenticateByCredentials(request.Username, request.Password, request.TenantId);
            }
            else
            {
                _logger.LogError("");
                // Any provider name other than the two above ends here, and because the exception
                // is caught below the caller gets null, not an error.
                throw new ArgumentException($"Неподдерживаемый провайдер: {authProvider}");
            }
            
            
            // Генерируем токены
            var accessToken = _tokenService.GenerateAccessToken(userInfo);
            // The token service saves the refresh token with the client IP and username before the
            // response is built.
            var refreshToken = await _tokenService.GenerateRefreshToken(userInfo.Id, userInfo.TenantId, clientIp,userInfo.Username);
            
            return new LoginResponse
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                ExpiresIn = _tokenConfig.AccessTokenExpirationMinutes
            };
        }
        catch (UnauthorizedAccessException)
        {
            _logger.LogError("Ошибка аутентификации");
            return null;
        }
        catch (ArgumentException)
        {
            _logger.LogError("Некорректные параметры запроса");
            return null;
        }
    }

    /// <summary>
    /// As with login, every failure ends in a logged null, but here exceptions of all types are
    /// caught.
    /// </summary>
    public async Task<LoginResponse> RefreshTokensAsync(TokenRefreshRequest request, string clientIp)
    {
        // Steps run in a fixed order: repository validity check, marking the token used, reloading
        // its record, loading the user, and only then issuing new tokens.
        try
        {
            // Проверяем валидность refresh токена
            if (!await _tokenService.IsRefreshTokenValid(request.RefreshToken))
            {
                _logger.LogError("Недействительный refresh токен");
                    return null;
            }

            // Помечаем refresh токен как использованный
            if (!await _tokenService.UseRefreshToken(request.RefreshToken, clientIp))
            {
                _logger.LogError("Не удалось использовать токен");
                return null;
            }

            // Получаем информацию о токене
            var refreshToken = await _refreshTokenRepository.GetByToken(request.RefreshToken);
            // The record is read after UseRefreshToken has already marked it used, so a null here
            // or a missing user below leaves the presented token consumed with no replacement
            // issued.
            if (refreshToken == null)
            {
                _logger.LogError("Refresh токен не найден");
                return null;
            }

            // Получаем информацию о пользователе
            var userInfo = await _userService.GetUserById(refreshToken.UserId);
            if (userInfo == null)
            {
                _logger.LogError("Пользователь не найден");
                return null;
            }
            
            // Генерируем новые токены
            var newAccessToken = _tokenService.GenerateAccessToken(userInfo);
            // Roles and permissions come from the fresh user lookup, so changes made since the
            // previous token appear in the new access token.
            var newRefreshToken = await _tokenService.GenerateRefreshToken(userInfo.Id, userInfo.TenantId, clientIp, userInfo.Username);
            
            return new LoginResponse
            {
                AccessToken = newAccessToken,
                RefreshToken = newRefreshToken,
                ExpiresIn = _tokenConfig.AccessTokenExpirationMinutes
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при обновлении токенов");
        }

        // Reached only after the catch block has logged an exception, because every other path
        // returns earlier.
        return null;
    }

    public async Task<UserInfo> IntrospectTokenAsync(TokenIntrospectionRequest request)
    {
        // ValidateToken yields null for any token that fails validation or parsing, so the caller
        // must handle null.
        var userInfo = await _tokenService.ValidateToken(request.Token);
        return userInfo;
    }
}
