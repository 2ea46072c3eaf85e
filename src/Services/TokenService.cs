/*
 * Issues and checks the tokens used for login. Access tokens are JWTs signed with HMAC-SHA256 from
 * the configured key and carry the user's id, email, tenant, name, roles and permissions. Refresh
 * tokens are random strings saved through the refresh-token repository, and they are later
 * checked, marked used or revoked there. When an access token is validated, its role and
 * permission claims are intersected with the user's current grants from the authorization service,
 * so rights removed since issue are dropped.
 */
using Microsoft.IdentityModel.Tokens;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Entities;
using Mitevex.ResourceManagement.Domain.Models;
using Mitevex.ResourceManagement.Options;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;


namespace Mitevex.ResourceManagement.Services;

public class TokenService : ITokenService
{
    private readonly TokenConfiguration _config;
    private readonly IAuthorizationService _authorizationService;
    private readonly IRefreshTokenRepository _refreshTokenRepository;

    public TokenService(IOptions<TokenConfiguration> config, 
        IAuthorizationService authorizationService, 
        IRefreshTokenRepository refreshTokenRepository)
    {
        _config = config.Value;
        _authorizationService = authorizationService;
        _refreshTokenRepository = refreshTokenRepository;
    }

    public string GenerateAccessToken(UserInfo userInfo)
    {
        // The Claim constructor rejects a null value, so a null Email or Username makes token
        // creation throw; UserService fills empty strings instead.
        var claims = new List<Claim>
        {
            // Standard claims
            new Claim(ClaimTypes.NameIdentifier, userInfo.Id.ToString()),
            new Claim(ClaimTypes.Email, userInfo.Email),
            new Claim("tenant_id", userInfo.TenantId.ToString()),
            new Claim(ClaimTypes.Name, userInfo.Username)
        };

        // Add roles
        foreach (var role in userInfo.Roles)
        {
            // Each entry becomes one claim, so duplicate role names become duplicate claims;
            // ValidateToken later collapses them.
            claims.Add(new Claim(ClaimTypes.Role, role));
        }

        // Add permissions
        foreach (var permission in userInfo.Permissions)
        {
            claims.Add(new Claim("permission", permission));
        }

        // The key is the UTF-8 bytes of the configured string, and ValidateToken derives it the
        // same way, so any change must be made in both places.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config.Key));
        var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
        
        // Expiry is the current UTC time plus AccessTokenExpirationMinutes; for example, 30 gives
        // a token valid for 30 minutes.
        var token = new JwtSecurityToken(
            issuer: _config.Issuer,
            audience: _config.Audience,
            claims: claims,
            expires: DateTime.UtcNow.AddMinutes(_config.AccessTokenExpirationMinutes),
            signingCredentials: credentials
        );

        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    public async Task<string> GenerateRefreshToken(Guid userId, Guid tenantId, string requestedFromIp = null, string subject = null)
    {
        // Sixteen random bytes encode to a 24-character Base64 string ending in "==".
        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
		
        // Only the random string goes to the client; the user, tenant, expiry, IP and subject stay
        // in this stored record.
        var refreshToken = new RefreshToken
        {
            Token = token,
            UserId = userId,
            TenantId = tenantId,
            ExpiresAt = DateTimeOffset.UtcNow.AddDays(_config.RefreshTokenExpirationDays),
            RequestedFromIp = requestedFromIp,
            Subject = subject
        };

        // Сохраняем в БД через репозиторий
        await _refreshTokenRepository.Add(refreshToken);
		
        return token;
    }

    /// <summary>
    /// Returns null for any failure, including a bad signature, the wrong issuer or audience,
    /// expiry, missing claims, or errors from the authorization service.
    /// </summary>
    public async Task<UserInfo> ValidateToken(string token)
    {
        try
		{
			var tokenHandler = new JwtSecurityTokenHandler();
			var key = Encoding.UTF8.GetBytes(_config.Key);
			
			var validationParameters = new TokenValidationParameters
			{
				ValidateIssuerSigningKey = true,
				IssuerSigningKey = new SymmetricSecurityKey(key),
				ValidateIssuer = true,
				ValidIssuer = _config.Issuer,
				ValidateAudience = true,
				ValidAudience = _config.Audience,
				ValidateLifetime = true,
				ClockSkew = TimeSpan.Zero
			};

			// The signature, issuer, audience and lifetime are all checked, and with zero clock
			// skew a token is rejected the moment it expires.
			var principal = tokenHandler.ValidateToken(token, validationParameters, out _);
			
			// A missing id or tenant claim becomes Guid.Parse on an empty string, which throws and
			// so yields null.
			var userId = Guid.Parse(principal.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? string.Empty);
			var email = principal.FindFirst(ClaimTypes.Email)?.Value ?? string.Empty;
			var tenantId = Guid.Parse(principal.FindFirst("tenant_id")?.Value ?? string.Empty);
			var username = principal.FindFirst(ClaimTypes.Name)?.Value ?? string.Empty;
			var roles = principal.FindAll(ClaimTypes.Role).Select(c => c.Value).ToList();
			var permissions = principal.FindAll("permission").Select(c => c.Value).ToList();
			
			// Дополнительные проверки прав из репозиториев
			// 1. Проверяем роли пользователя
			var validRoles = await _authorizationService.GetUserRoles(userId, tenantId);
			// 2. Проверяем разрешения пользователя
			var validPermissions = await _authorizationService.GetUserPermissions(userId, tenantId);
			
			// 3. Фильтруем только валидные роли и разрешения
			roles = roles.Intersect(validRoles).ToList();
			// Together with the line above, this keeps only claims still granted now: token roles
			// [admin, editor] with current roles [editor, viewer] give [editor]. Newly granted
			// rights are not added, duplicates drop out, and the comparison is case-sensitive.
			permissions = permissions.Intersect(validPermissions).ToList();

			return new UserInfo
			{
				Id = userId,
				Email = email,
				Username = username,
				TenantId = tenantId,
				Roles = roles,
				Permissions = permissions
			};
		}
		catch
		{
			return null;
		}
    }

    public async Task<bool> IsTokenValid(string token)
    {
        var userInfo = await ValidateToken(token);
        return userInfo != null;
    }

    /// <summary>
    /// The interface method returns a plain Task, so it forwards to the public overload and the
    /// bool result is dropped.
    /// </summary>
    Task ITokenService.RevokeRefreshToken(string refreshToken)
    {
        return RevokeRefreshToken(refreshToken);
    }

    public async Task<bool> IsRefreshTokenValid(string refreshToken)
    {
        return await _refreshTokenRepository.IsValid(refreshToken);
    }

    public async Task<bool> RevokeRefreshToken(string refreshToken)
    {
        // Отзываем конкретный токен
        return await _refreshTokenRepository.Revoke(refreshToken, null);
    }

    /// <summary>
    /// Returns false for unknown tokens or ones whose IsValid is false; otherwise it records the
    /// use time and IP and saves the record.
    /// </summary>
    public async Task<bool> UseRefreshToken(string refreshToken, string? usedFromIp = null)
    {
        // Логика использования refresh токена (например, пометка как использованного)
        var token = await _refreshTokenRepository.GetByToken(refreshToken);
        if (token == null || !token.IsValid )
            return false;

        token.IsUsed = true;
        token.UsedAt = DateTimeOffset.UtcNow;
        token.UsedFromIp = usedFromIp;
        await _refreshTokenRepository.Update(token.Id, token);
        return true;
    }

    public async Task RevokeAllUserRefreshTokens(Guid userId)
    {
        // Отзываем все токены пользователя
        await _refreshTokenRepository.RevokeAllByUserId(userId, null);
    }
}
