namespace Mitevex.ResourceManagement.Contracts.Models.Requests
{
    /// <summary>
    /// Запрос обновления токенов
    /// </summary>
    public class TokenRefreshRequest
    {
        public string RefreshToken { get; set; } = string.Empty;
    }
}
