using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Abstractions.Services
{
    public interface ITenantService
    {
        /// <summary>
        /// Получает тенант по его Id
        /// </summary>
        /// <param name="id">Идентификатор тенанта</param>
        /// <returns>Тенант или null, если не найден</returns>
        Task<Tenant?> GetById(Guid id);

        /// <summary>
        /// Получает тенант по его имени
        /// </summary>
        /// <param name="name">Имя тенанта</param>
        /// <returns>Тенант или null, если не найден</returns>
        Task<Tenant?> GetByName(string name);

        /// <summary>
        /// Получает список всех тенантов
        /// </summary>
        /// <returns>Перечисление всех тенантов</returns>
        Task<IEnumerable<Tenant>> GetAll();

        /// <summary>
        /// Создает новый тенант
        /// </summary>
        /// <param name="tenant">Данные нового тенанта</param>
        /// <returns>Созданный тенант</returns>
        Task<Tenant> Create(Tenant tenant);

        /// <summary>
        /// Обновляет существующий тенант
        /// </summary>
        /// <param name="tenant">Данные для обновления</param>
        /// <returns>Обновленный тенант</returns>
        Task<Tenant> Update(Tenant tenant);

        /// <summary>
        /// Удаляет тенант
        /// </summary>
        /// <param name="id">Идентификатор тенанта</param>
        Task Delete(Guid id);

        /// <summary>
        /// Проверяет существование тенанта
        /// </summary>
        /// <param name="id">Идентификатор тенанта</param>
        /// <returns>true - если тенант существует, false - если нет</returns>
        Task<bool> Exists(Guid id);

        /// <summary>
        /// Получает имя провайдера аутентификации по умолчанию для тенанта
        /// </summary>
        /// <param name="tenantId">Идентификатор тенанта</param>
        /// <returns>Имя провайдера по умолчанию</returns>
        Task<string> GetDefaultAuthProvider(Guid tenantId);

        /// <summary>
        /// Обновляет провайдер аутентификации по умолчанию для тенанта
        /// </summary>
        /// <param name="tenantId">Идентификатор тенанта</param>
        /// <param name="authProvider">Имя провайдера</param>
        Task SetDefaultAuthProvider(Guid tenantId, string authProvider);
    }
}
