using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Repositories
{
    /// <summary>
    /// Контекст базы данных: таблицы Identity, тенанты, разрешения ролей и рефреш-токены
    /// </summary>
    public class SecurityDbContext : IdentityDbContext<User, Role, Guid>, IDbContext
    {
        public SecurityDbContext(DbContextOptions<SecurityDbContext> options) : base(options)
        {
        }

        public DbSet<Tenant> Tenants => Set<Tenant>();
        public DbSet<Permission> Permissions => Set<Permission>();
        public DbSet<RefreshToken> RefreshTokens => Set<RefreshToken>();

        DbContext IDbContext.DbContext => this;

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            builder.Entity<Role>().HasMany(r => r.Permissions).WithMany();
            builder.Entity<RefreshToken>().HasIndex(t => t.Token).IsUnique();
        }
    }
}
