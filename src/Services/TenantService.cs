/*
 * Applies business rules around tenant records on top of the tenant repository and stores the name
 * of each tenant's default login provider. Create and Update keep tenant names unique by looking
 * the name up first. Update, Delete and both auth-provider methods first load the tenant and throw
 * NotFoundException when it is absent. Plain reads pass straight through to the repository.
 */
using Mitevex.ContractApiResponse.Library;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Entities;
using Mitevex.ResourceManagement.Repositories;

namespace Mitevex.ResourceManagement.Services;

public class TenantService : ITenantService
{
    private ITenantRepository _repository;

    public TenantService(ITenantRepository repository)
    {
        _repository = repository;
    }
    
    public async Task<Tenant> GetById(Guid id)
    {
        return await _repository.GetById(id);
    }

    public async Task<Tenant> GetByName(string name)
    {
        return await _repository.GetByName(name);
    }

    public async Task<IEnumerable<Tenant>> GetAll()
    {
        return await _repository.GetAll();
    }

    public async Task<Tenant> Create(Tenant tenant)
    {
        // Бизнес-правила перед созданием
        var existingTenant = await _repository.GetByName(tenant.Name);
        // Any existing tenant that the repository matches by this name blocks creation with
        // ConflictException.
        if (existingTenant != null)
            throw new ConflictException($"Тенант с названием '{tenant.Name}' уже существует");

        return await _repository.Add(tenant);
    }

    public async Task<Tenant> Update(Tenant tenant)
    {
        var existing = await _repository.GetById(tenant.Id);
        if (existing == null)
            throw new NotFoundException($"Изменяемый тенант с идентификатором {tenant.Id} не найден");

        // Проверка на уникальность имени
        var tenantByName = await _repository.GetByName(tenant.Name);
        // The name check excludes the tenant itself: tenant A keeping its own name passes, because
        // the match has A's id, but renaming A to tenant B's name throws ConflictException.
        if (tenantByName != null && tenantByName.Id != tenant.Id)
            throw new ConflictException($"Тенант с названием '{tenant.Name}' уже существует");

        return await _repository.Update(tenant.Id, tenant);
    }

    public async Task Delete(Guid id)
    {
        var tenant = await _repository.GetById(id);
        if (tenant == null)
            throw new NotFoundException($"Удаляемый тенант с идентификатором {id} не найден");
        
        await _repository.Delete(id);
    }

    public async Task<bool> Exists(Guid id)
    {
        return await _repository.Exists(id);
    }

    /// <summary>
    /// AuthService accepts only "cryptopro" and "mitevex", in any letter case, from the value
    /// returned here.
    /// </summary>
    public async Task<string> GetDefaultAuthProvider(Guid tenantId)
    {
        var tenant = await _repository.GetById(tenantId);
        if (tenant == null)
            throw new NotFoundException($"Тенант с идентификатором '{tenantId}' не найден");
            
        return tenant.DefaultAuthProvider;
    }

    public async Task SetDefaultAuthProvider(Guid tenantId, string authProvider)
    {
        var tenant = await _repository.GetById(tenantId);
        if (tenant == null)
            throw new NotFoundException($"Тенант с идентификатором '{tenantId}' не найден");
            
        // The value is saved as given, with no check against the providers AuthService supports.
        tenant.DefaultAuthProvider = authProvider;
        await _repository.Update(tenantId, tenant);
    }
}
