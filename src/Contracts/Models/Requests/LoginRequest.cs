namespace Mitevex.ResourceManagement.Contracts.Models.Requests
{
    /// <summary>
    /// Запрос входа: логин и пароль или код внешнего провайдера
    /// </summary>
    public class LoginRequest
    {
        public Guid TenantId { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public string? Code { get; set; }
        public string? RedirectUri { get; set; }
    }
}
