/*
 * Option classes for the CryptoPro OpenID Connect client settings and for the issuer, key and
 * lifetime settings of issued tokens.
 */
namespace Mitevex.ResourceManagement.Options
{
    public class CryptoProConfiguration
    {
        /// <summary>
        /// Base URL of the identity server; the provider appends "/connect/token" to it, so a
        /// trailing slash would produce a double slash.
        /// </summary>
        public string Authority { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;
        public string ClientSecret { get; set; } = string.Empty;
        public string RedirectUri { get; set; } = string.Empty;
        public string ResponseType { get; set; } = "code";
        public string Scope { get; set; } = "openid profile email";
    }

    public class TokenConfiguration
    {
        public string Issuer { get; set; } = string.Empty;
        public string Audience { get; set; } = string.Empty;
        public string Key { get; set; } = string.Empty;
        public bool UseGostSign { get; set; }
        /// <summary>
        /// Lifetimes default to 60 minutes for access tokens and 30 days for refresh tokens when
        /// not configured.
        /// </summary>
        public int AccessTokenExpirationMinutes { get; set; } = 60;
        public int RefreshTokenExpirationDays { get; set; } = 30;
    }
}
