using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Domain.Entities
{
    /// <summary>
    /// Рефреш-токен пользователя
    /// </summary>
    public class RefreshToken : IBaseEntity
    {
        public Guid Id { get; set; }
        public string Token { get; set; } = string.Empty;
        public Guid UserId { get; set; }
        public Guid TenantId { get; set; }
        public DateTimeOffset ExpiresAt { get; set; }
        public string? RequestedFromIp { get; set; }
        public string? Subject { get; set; }
        public bool IsUsed { get; set; }
        public DateTimeOffset? UsedAt { get; set; }
        public string? UsedFromIp { get; set; }
        public DateTimeOffset? RevokedAt { get; set; }
        public string? RevokedReason { get; set; }

        /// <summary>
        /// Токен не использован, не отозван и не истек
        /// </summary>
        public bool IsValid => !IsUsed && RevokedAt == null && ExpiresAt > DateTimeOffset.UtcNow;
    }
}
