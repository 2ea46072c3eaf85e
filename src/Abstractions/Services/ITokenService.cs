using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Abstractions.Services
{
    public interface ITokenService
    {
        /// <summary>
        /// Генерирует access token для пользователя
        /// </summary>
        /// <param name="userInfo">Информация о пользователе</param>
        /// <returns>Строка с JWT или другим форматом access token</returns>
        string GenerateAccessToken(UserInfo userInfo);

        /// <summary>
        /// Генерирует refresh token для пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя в системе</param>
        /// <param name="requestedFromIp">IP-адрес, с которого запрошен токен (опционально)</param>
        /// <param name="subject">Дополнительная информация о токене (опционально)</param>
        /// <returns>Refresh token</returns>
        Task<string> GenerateRefreshToken(Guid userId, Guid tenantId, string? requestedFromIp = null, string? subject = null);

        /// <summary>
        /// Проверяет валидность access token
        /// </summary>
        /// <param name="token">Access token для проверки</param>
        /// <returns>Информация о пользователе, если токен валиден, иначе null</returns>
        Task<UserInfo?> ValidateToken(string token);

        /// <summary>
        /// Валидирует интроспекцию access token
        /// </summary>
        /// <param name="token">Access token для проверки</param>
        /// <returns>true - если token действителен, иначе false</returns>
        Task<bool> IsTokenValid(string token);

        /// <summary>
        /// Проверяет валидность refresh token
        /// </summary>
        /// <param name="refreshToken">Refresh token для проверки</param>
        /// <returns>true - если токен валиден, иначе false</returns>
        Task<bool> IsRefreshTokenValid(string refreshToken);

        /// <summary>
        /// Отзывает refresh token
        /// </summary>
        /// <param name="refreshToken">Refresh token для отзыва</param>
        Task RevokeRefreshToken(string refreshToken);

        /// <summary>
        /// Использует refresh token, помечая его как использованный
        /// </summary>
        /// <param name="refreshToken">Refresh token для использования</param>
        /// <param name="usedFromIp">IP-адрес, с которого вызвано использование (опционально)</param>
        /// <returns>true - если токен успешно использован, иначе false</returns>
        Task<bool> UseRefreshToken(string refreshToken, string? usedFromIp = null);

        /// <summary>
        /// Отзывает все refresh tokens для пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        Task RevokeAllUserRefreshTokens(Guid userId);
    }
}
