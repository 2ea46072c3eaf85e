using Mitevex.ResourceManagement.Domain.Entities;
using Mitevex.ResourceManagement.Repositories;

namespace Mitevex.ResourceManagement.Abstractions.Services
{
    public interface IRefreshTokenRepository : IBaseRepository<RefreshToken>
    {
        /// <summary>
        /// Получает рефреш-токен по его значению
        /// </summary>
        /// <param name="token">Значение рефреш-токена</param>
        /// <returns>Рефреш-токен или null, если не найден</returns>
        Task<RefreshToken?> GetByToken(string token);

        /// <summary>
        /// Получает все рефреш-токены пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <returns>Список рефреш-токенов пользователя</returns>
        Task<List<RefreshToken>> GetByUserId(Guid userId);

        /// <summary>
        /// Удаляет все рефреш-токены пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        Task DeleteByUserId(Guid userId);

        /// <summary>
        /// Проверяет, является ли рефреш-токен действительным
        /// </summary>
        /// <param name="token">Значение рефреш-токена</param>
        /// <returns>true - если токен действителен, false - если нет</returns>
        Task<bool> IsValid(string token);

        /// <summary>
        /// Отзывает рефреш-токен
        /// </summary>
        /// <param name="token">Значение рефреш-токена</param>
        /// <param name="revokedReason">Причина отзыва</param>
        /// <returns>true - если токен успешно отозван, false - если нет</returns>
        Task<bool> Revoke(string token, string? revokedReason = null);

        /// <summary>
        /// Отзывает все рефреш-токены пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <param name="revokedReason">Причина отзыва токенов</param>
        /// <returns>Количество отозванных токенов</returns>
        Task<int> RevokeAllByUserId(Guid userId, string? revokedReason = null);
    }
}
