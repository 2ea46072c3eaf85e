namespace Mitevex.ResourceManagement.Domain.Models
{
    /// <summary>
    /// Информация о пользователе, его ролях и разрешениях в тенанте
    /// </summary>
    public class UserInfo
    {
        public Guid Id { get; set; }
        public string Email { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public Guid TenantId { get; set; }
        public List<string> Roles { get; set; } = [];
        public List<string> Permissions { get; set; } = [];
        public Dictionary<string, string> Claims { get; set; } = [];
    }
}
