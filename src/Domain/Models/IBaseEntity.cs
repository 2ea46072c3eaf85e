namespace Mitevex.ResourceManagement.Domain.Models
{
    /// <summary>
    /// Сущность с идентификатором
    /// </summary>
    public interface IBaseEntity
    {
        Guid Id { get; set; }
    }
}
