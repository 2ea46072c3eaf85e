/*
 * Default provider "Mitevex" resolves because the factory lowercases it to "mitevex".
 */
namespace Mitevex.ResourceManagement.Options
{
    public class TenantConfiguration
    {
        public string DefaultAuthProvider { get; set; } = "Mitevex";
    }
}
