/*
 * Runs the tenant service against the shared database that TestHost builds. The tests cover a full
 * create-read-update-delete cycle, the conflict and not-found errors for taken names and unknown
 * ids, and reading and changing a tenant's default auth provider. Each test makes its own tenants
 * with random names, so the tests can run in any order on the same data.
 */
using Microsoft.Extensions.DependencyInjection;
using Mitevex.ContractApiResponse.Library;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Tests;

public class TenantTests
{
    [Fact]
    public async Task TenantsAreCreatedReadUpdatedAndDeleted()
    {
        var services = TestHost.Scope();
        var tenants = services.GetRequiredService<ITenantService>();
        var tenant = await services.CreateTenant();

        Assert.Equal(tenant.Id, (await tenants.GetByName(tenant.Name))!.Id);
        Assert.Contains(await tenants.GetAll(), t => t.Id == tenant.Id);

        var renamed = new Tenant { Id = tenant.Id, Name = tenant.Name + "-renamed", DefaultAuthProvider = "Mitevex" };
        await tenants.Update(renamed);
        // Reads through a new scope, and so a new context, so the assertion sees the stored row
        // rather than an entity that the first scope's context may still track.
        Assert.Equal(renamed.Name, (await TestHost.Scope().GetRequiredService<ITenantService>().GetById(tenant.Id))!.Name);

        await tenants.Delete(tenant.Id);
        Assert.False(await tenants.Exists(tenant.Id));
        Assert.Null(await tenants.GetById(tenant.Id));
    }

    [Fact]
    public async Task TakenNamesAndUnknownIdsAreRefused()
    {
        var services = TestHost.Scope();
        var tenants = services.GetRequiredService<ITenantService>();
        var first = await services.CreateTenant();
        var second = await services.CreateTenant();

        // Create refuses a name that is already in use, and Update refuses to move the second
        // tenant onto the first tenant's name.
        await Assert.ThrowsAsync<ConflictException>(() => tenants.Create(new Tenant { Name = first.Name }));
        await Assert.ThrowsAsync<ConflictException>(() => tenants.Update(new Tenant { Id = second.Id, Name = first.Name }));
        // A fresh random Guid matches no tenant, so both Update and Delete report NotFound.
        await Assert.ThrowsAsync<NotFoundException>(() => tenants.Update(new Tenant { Id = Guid.NewGuid(), Name = "unknown" }));
        await Assert.ThrowsAsync<NotFoundException>(() => tenants.Delete(Guid.NewGuid()));
    }

    [Fact]
    public async Task DefaultAuthProviderIsReadAndChanged()
    {
        var services = TestHost.Scope();
        var tenants = services.GetRequiredService<ITenantService>();
        var tenant = await services.CreateTenant();

        // The new tenant must report the provider that CreateTenant passes by default.
        Assert.Equal("Mitevex", await tenants.GetDefaultAuthProvider(tenant.Id));
        await tenants.SetDefaultAuthProvider(tenant.Id, "CryptoPro");
        Assert.Equal("CryptoPro", await TestHost.Scope().GetRequiredService<ITenantService>().GetDefaultAuthProvider(tenant.Id));

        await Assert.ThrowsAsync<NotFoundException>(() => tenants.GetDefaultAuthProvider(Guid.NewGuid()));
        await Assert.ThrowsAsync<NotFoundException>(() => tenants.SetDefaultAuthProvider(Guid.NewGuid(), "Mitevex"));
    }
}
