using Microsoft.AspNetCore.Identity;

namespace Mitevex.ResourceManagement.Domain.Entities
{
    /// <summary>
    /// Роль тенанта
    /// </summary>
    public class Role : IdentityRole<Guid>
    {
        public Guid TenantId { get; set; }
        public List<Permission> Permissions { get; set; } = [];
    }
}
