using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Domain.Entities
{
    /// <summary>
    /// Тенант
    /// </summary>
    public class Tenant : IBaseEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string DefaultAuthProvider { get; set; } = "Mitevex";
    }
}
