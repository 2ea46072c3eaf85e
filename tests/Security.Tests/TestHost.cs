/*
 * Wires the security library into a service container and offers helpers that create tenants,
 * users, roles and permissions for tests. The first call to Scope builds one shared provider and
 * drops and recreates the PostgreSQL database, so every test in the run starts from the same
 * freshly created schema. Each helper resolves its services from the provider it is called on and
 * builds names from a new Guid, so repeated calls don't collide on unique names.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Entities;
using Mitevex.ResourceManagement.Options;
using Mitevex.ResourceManagement.Providers;
using Mitevex.ResourceManagement.Repositories;

namespace Mitevex.ResourceManagement.Tests;

/// <summary>
/// Подключение библиотеки так же, как это делает хост (см. README), к PostgreSQL из scripts/with-services.sh
/// </summary>
public static class TestHost
{
    public const string Password = "Passw0rd!";

    /// <summary>
    /// Lazy runs the build and the database reset once, on first use, and shares the result with
    /// every later scope.
    /// </summary>
    private static readonly Lazy<ServiceProvider> _services = new(() =>
    {
        var services = Build();
        using var scope = services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<SecurityDbContext>().Database;
        db.EnsureDeleted();
        db.EnsureCreated();
        return services;
    });

    /// <summary>
    /// Each call opens a new scope over the shared provider, so each caller gets its own context
    /// and scoped services.
    /// </summary>
    public static IServiceProvider Scope() => _services.Value.CreateScope().ServiceProvider;

    /// <summary>
    /// Builds a separate provider without touching the database. The tokenKey parameter lets a
    /// caller swap the signing key.
    /// </summary>
    public static ServiceProvider Build(string tokenKey = "security-tests-signing-key-of-32-bytes-at-least")
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Token:Issuer"] = "security-tests",
                ["Token:Audience"] = "security-tests",
                ["Token:Key"] = tokenKey
            })
            .AddEnvironmentVariables()
            .Build();

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddDbContext<SecurityDbContext>(o => o.UseNpgsql(configuration.GetConnectionString("Security")));
        services.AddIdentity<User, Role>().AddEntityFrameworkStores<SecurityDbContext>();
        services.Configure<TokenConfiguration>(configuration.GetSection("Token"));
        services.Configure<CryptoProConfiguration>(configuration.GetSection("CryptoPro"));
        services.AddHttpClient<CryptoProIdentityProvider>();
        services.AddDomain();
        return services.BuildServiceProvider();
    }

    public static async Task<Tenant> CreateTenant(this IServiceProvider services, string provider = "Mitevex")
    {
        return await services.GetRequiredService<ITenantService>()
            .Create(new Tenant { Name = "tenant-" + Guid.NewGuid(), DefaultAuthProvider = provider });
    }

    public static async Task<User> CreateUser(this IServiceProvider services, Guid tenantId)
    {
        var user = new User { UserName = "user-" + Guid.NewGuid(), Email = "user@example.test", TenantId = tenantId };
        var result = await services.GetRequiredService<UserManager<User>>().CreateAsync(user, Password);
        // Asserting here makes a failed identity result fail the test where it happens, not later.
        Assert.True(result.Succeeded);
        return user;
    }

    public static async Task<Role> CreateRole(this IServiceProvider services, Guid tenantId)
    {
        var role = new Role { Name = "role-" + Guid.NewGuid(), TenantId = tenantId };
        Assert.True((await services.GetRequiredService<RoleManager<Role>>().CreateAsync(role)).Succeeded);
        return role;
    }

    public static async Task<Permission> CreatePermission(this IServiceProvider services, Guid tenantId)
    {
        var db = services.GetRequiredService<SecurityDbContext>();
        // Permissions go straight into the context and are saved at once, so the entity is already
        // stored when the helper returns it.
        var permission = db.Permissions.Add(new Permission { Name = "permission-" + Guid.NewGuid(), TenantId = tenantId }).Entity;
        await db.SaveChangesAsync();
        return permission;
    }
}
