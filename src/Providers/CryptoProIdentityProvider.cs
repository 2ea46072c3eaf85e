/*
 * Signs users in through an OpenID Connect authorization-code exchange with a CryptoPro server.
 * The code is posted to the token endpoint, the id_token payload is decoded into a claim
 * dictionary, and the subject claim is used to find or create the local user through IUserService
 * before roles and permissions are loaded. CryptoProTokenResponse carries the endpoint's JSON
 * reply. Password sign-in is not offered by this provider.
 */
using Mitevex.ResourceManagement.Abstractions.Providers;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Models;
using Mitevex.ResourceManagement.Options;
using Microsoft.Extensions.Options;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mitevex.ResourceManagement.Providers
{
    public class CryptoProIdentityProvider : IExternalIdentityProvider
    {
        private readonly HttpClient _httpClient;
        private readonly CryptoProConfiguration _config;
        private readonly ITokenService _tokenService;
        private readonly IUserService _userService;

        public CryptoProIdentityProvider(
            HttpClient httpClient, 
            IOptions<CryptoProConfiguration> config, 
            ITokenService tokenService,
            IUserService userService)
        {
            _httpClient = httpClient;
            _config = config.Value;
            _tokenService = tokenService;
            _userService = userService;
        }

        /// <summary>
        /// Callers choosing this provider for username and password always get
        /// NotImplementedException.
        /// </summary>
        public Task<UserInfo> AuthenticateByCredentials(string username, string password, Guid tenantId)
        {
            throw new NotImplementedException("CryptoPro в данный момент не поддерживается");
        }

        /// <summary>
        /// Runs exchange, decode and mapping in that order; an HTTP failure, malformed id_token or
        /// deserialization failure propagates as an exception rather than a null result.
        /// </summary>
        public async Task<UserInfo> AuthenticateByExternalCode(string code, string redirectUri, Guid tenantId)
        {
            // 1. Обмениваем код на токены
            CryptoProTokenResponse tokenResponse = await ExchangeCodeForTokens(code, redirectUri);

            // 2. Получаем информацию о пользователе из id_token
            Dictionary<string, object> userClaims = GetUserInfoFromToken(tokenResponse.IdToken);

            // 3. Нормализуем данные пользователя
            UserInfo userInfo = await MapExternalUserToInternal(userClaims, tenantId);

            return userInfo;
        }

        /// <summary>
        /// Posts the code as form-urlencoded data, with client id and secret in the body, to
        /// {Authority}/connect/token; a non-2xx status throws HttpRequestException through
        /// EnsureSuccessStatusCode.
        /// </summary>
        private async Task<CryptoProTokenResponse> ExchangeCodeForTokens(string code, string redirectUri)
        {
            string tokenEndpoint = $"{_config.Authority}/connect/token";

            // OAuth requires redirect_uri to match the one used when the code was issued, which is
            // why the caller's value is sent instead of the configured RedirectUri.
            Dictionary<string, string> requestParams = new()
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = redirectUri,
                ["client_id"] = _config.ClientId,
                ["client_secret"] = _config.ClientSecret
            };

            HttpRequestMessage request = new(HttpMethod.Post, tokenEndpoint)
            {
                Content = new FormUrlEncodedContent(requestParams)
            };

            HttpResponseMessage response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();

            string jsonResponse = await response.Content.ReadAsStringAsync();
            // A body of literal JSON null deserializes to null and becomes
            // InvalidOperationException below; fields absent from the JSON keep their empty-string
            // or zero defaults.
            CryptoProTokenResponse? tokenResponse = JsonSerializer.Deserialize<CryptoProTokenResponse>(jsonResponse);

            return tokenResponse ?? throw new InvalidOperationException("Failed to deserialize token response");
        }

        /// <summary>
        /// Reads claims from the payload segment of the JWT only.
        /// </summary>
        private Dictionary<string, object> GetUserInfoFromToken(string idToken)
        {
            // A JWT is header, payload and signature joined by dots, so any other part count is
            // rejected.
            string[] tokenParts = idToken.Split('.');
            if (tokenParts.Length != 3)
                throw new InvalidOperationException("Invalid JWT token format");

            // JWT segments are Base64Url, so '-' and '_' are mapped back to '+' and '/' and the
            // stripped '=' padding is restored before Convert.FromBase64String will accept the
            // text.
            string payload = tokenParts[1].Replace('-', '+').Replace('_', '/');
            
            // Pads to a multiple of four: a 22-character payload gives 4 - 22 % 4 = 2, so "==" is
            // appended; a length already divisible by four gives 4, meaning no padding.
            int padding = 4 - payload.Length % 4;
            if (padding != 4)
            {
                payload += new string('=', padding);
            }

            byte[] decodedBytes = Convert.FromBase64String(payload);
            string payloadJson = System.Text.Encoding.UTF8.GetString(decodedBytes);

            // A payload that is not a JSON object, such as an array or a string, makes Deserialize
            // throw JsonException.
            Dictionary<string, JsonElement>? claimsDict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(payloadJson);
            
            Dictionary<string, object> result = [];
            foreach (var kvp in claimsDict!)
            {
                // Преобразуем JsonElement в соответствующий тип .NET
                switch (kvp.Value.ValueKind)
                {
                    case JsonValueKind.String:
                        result[kvp.Key] = kvp.Value.GetString()!;
                        break;
                    // GetInt64 throws FormatException for fractional numbers or values beyond the
                    // long range; integer claims such as exp and iat convert directly.
                    case JsonValueKind.Number:
                        result[kvp.Key] = kvp.Value.GetInt64();
                        break;
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        result[kvp.Key] = kvp.Value.GetBoolean();
                        break;
                    // String items keep their value and JSON null items fall back to their raw
                    // text "null".
                    case JsonValueKind.Array:
                        string[] array = kvp.Value.EnumerateArray()
                            .Select(e => e.GetString() ?? e.GetRawText())
                            .ToArray();
                        result[kvp.Key] = array;
                        break;
                    // Object and null claims are stored as raw JSON text, so a null claim becomes
                    // the string "null".
                    default:
                        result[kvp.Key] = kvp.Value.GetRawText();
                        break;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Finds the local user by external subject within the tenant, creating it on first sign-in
        /// or pushing the fresh claims to it otherwise, then builds a new UserInfo from the stored
        /// identity plus current roles and permissions.
        /// </summary>
        private async Task<UserInfo> MapExternalUserToInternal(Dictionary<string, object> externalClaims, Guid tenantId)
        {
            // A missing sub or email falls back to an empty string, and a missing
            // preferred_username falls back to sub.
            string sub = externalClaims.ContainsKey("sub") ? externalClaims["sub"].ToString()! : string.Empty;
            string email = externalClaims.ContainsKey("email") ? externalClaims["email"].ToString()! : string.Empty;
            string username = externalClaims.ContainsKey("preferred_username") 
                ? externalClaims["preferred_username"].ToString()! 
                : sub;

            UserInfo? internalUser = await _userService.GetUserByExternalId(sub, tenantId);
            
            if (internalUser == null)
            {
                // Claims are flattened to strings for the new record; the Guid generated here can
                // be replaced by whatever CreateUserFromExternal returns, since that result is
                // used from here on.
                internalUser = new UserInfo
                {
                    Id = Guid.NewGuid(),
                    Email = email,
                    Username = username,
                    TenantId = tenantId,
                    Claims = externalClaims.ToDictionary(
                        kvp => kvp.Key, 
                        kvp => kvp.Value.ToString() ?? string.Empty)
                };
                
                internalUser = await _userService.CreateUserFromExternal(internalUser, sub);
            }
            else
            {
                // Existing users receive the typed claim dictionary, not the stringified copy
                // built on creation.
                await _userService.UpdateUserFromExternal(internalUser.Id, externalClaims);
            }

            // Получаем связанные с пользователем роли и разрешения
            List<string> roles = await _userService.GetUserRoles(internalUser.Id);
            // Roles and permissions are read after the create or update; the returned object
            // carries identity, tenant, roles and permissions but the external claims are not
            // copied into it.
            List<string> permissions = await _userService.GetUserPermissions(internalUser.Id);

            // Формируем результат
            return new UserInfo
            {
                Id = internalUser.Id,
                Email = internalUser.Email,
                Username = internalUser.Username,
                TenantId = internalUser.TenantId,
                Roles = roles,
                Permissions = permissions
            };
        }
    }

    /// <summary>
    /// JsonPropertyName maps the endpoint's snake_case fields; of these, the provider reads only
    /// IdToken.
    /// </summary>
    public class CryptoProTokenResponse
    {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; } = string.Empty;
        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }
        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; } = string.Empty;
        /// <summary>
        /// If the server omits id_token, the empty default splits into one part and
        /// GetUserInfoFromToken rejects it as an invalid JWT format.
        /// </summary>
        [JsonPropertyName("id_token")]
        public string IdToken { get; set; } = string.Empty;
        [JsonPropertyName("token_type")]
        public string TokenType { get; set; } = string.Empty;
    }
}
