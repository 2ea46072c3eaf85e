namespace Mitevex.ResourceManagement.Domain.Entities
{
    /// <summary>
    /// Разрешение тенанта
    /// </summary>
    public class Permission
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public Guid TenantId { get; set; }
    }
}
