namespace Mitevex.ResourceManagement.Contracts.Models.Requests
{
    /// <summary>
    /// Запрос интроспекции access token
    /// </summary>
    public class TokenIntrospectionRequest
    {
        public string Token { get; set; } = string.Empty;
    }
}
