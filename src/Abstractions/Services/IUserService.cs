using Mitevex.ResourceManagement.Domain.Entities;
using Mitevex.ResourceManagement.Domain.Models;

namespace Mitevex.ResourceManagement.Abstractions.Services
{
    public interface IUserService
    {
        /// <summary>
        /// Получает пользователя по его идентификатору во внешней системе
        /// </summary>
        /// <param name="externalId">Идентификатор во внешней системе</param>
        /// <param name="tenantId">Идентификатор тенанта</param>
        /// <returns>Объект пользователя или null</returns>
        Task<UserInfo?> GetUserByExternalId(string externalId, Guid tenantId);
        
        /// <summary>
        /// Получает пользователя по идентификатору в системе
        /// </summary>
        /// <param name="userId">Идентификатор в системе</param>
        /// <returns>Объект пользователя или null</returns>
        Task<UserInfo?> GetUserById(Guid userId);
        
        /// <summary>
        /// Создает нового пользователя на основе внешних данных
        /// </summary>
        /// <param name="userInfo">Информация о пользователе</param>
        /// <param name="externalId">Идентификатор во внешней системе</param>
        /// <returns>Созданный пользователь</returns>
        Task<UserInfo> CreateUserFromExternal(UserInfo userInfo, string externalId);
        
        /// <summary>
        /// Обновляет информацию пользователя
        /// </summary>
        /// <param name="userId">Идентификатор в системе</param>
        /// <param name="claims">Новые данные для обновления</param>
        /// <returns>Задача</returns>
        Task UpdateUserFromExternal(Guid userId, Dictionary<string, object> claims);
        
        /// <summary>
        /// Получает список ролей пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <returns>Список ролей</returns>
        Task<List<string>> GetUserRoles(Guid userId);
        
        /// <summary>
        /// Получает список разрешений пользователя
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <returns>Список разрешений</returns>
        Task<List<string>> GetUserPermissions(Guid userId);
    }
}
