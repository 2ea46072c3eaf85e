using Microsoft.AspNetCore.Identity;

namespace Mitevex.ResourceManagement.Domain.Entities
{
    /// <summary>
    /// Пользователь тенанта
    /// </summary>
    public class User : IdentityUser<Guid>
    {
        public Guid TenantId { get; set; }
        public DateTimeOffset? LastLoginAt { get; set; }
        public string? ExternalId { get; set; }
    }
}
