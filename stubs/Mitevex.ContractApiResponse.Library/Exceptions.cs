// Заглушка: замещает отдельную библиотеку Mitevex.ContractApiResponse.Library, которой нет в доступных реестрах.
// Содержит только те исключения, которые использует проект.
namespace Mitevex.ContractApiResponse.Library
{
    /// <summary>
    /// Конфликт с уже существующими данными
    /// </summary>
    public class ConflictException : Exception
    {
        public ConflictException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Запрошенные данные не найдены
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}
