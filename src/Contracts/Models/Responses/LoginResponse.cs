namespace Mitevex.ResourceManagement.Contracts.Models.Responses
{
    /// <summary>
    /// Выданная пара токенов
    /// </summary>
    public class LoginResponse
    {
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public int ExpiresIn { get; set; }
    }
}
