using Microsoft.EntityFrameworkCore;
using Mitevex.ResourceManagement.Abstractions.Services;
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Repositories
{
    public class RefreshTokenRepository : BaseRepository<RefreshToken>, IRefreshTokenRepository
    {
        public RefreshTokenRepository(IDbContext context) : base(context)
        {
        }

        public async Task<RefreshToken?> GetByToken(string token)
        {
            return await Entities.FirstOrDefaultAsync(t => t.Token == token);
        }

        public async Task<List<RefreshToken>> GetByUserId(Guid userId)
        {
            return await Entities.Where(t => t.UserId == userId).ToListAsync();
        }

        public async Task DeleteByUserId(Guid userId)
        {
            Entities.RemoveRange(await GetByUserId(userId));
            await _context.SaveChangesAsync();
        }

        public async Task<bool> IsValid(string token)
        {
            var refreshToken = await GetByToken(token);
            return refreshToken != null && refreshToken.IsValid;
        }

        public async Task<bool> Revoke(string token, string? revokedReason = null)
        {
            var refreshToken = await GetByToken(token);
            if (refreshToken == null || refreshToken.RevokedAt != null)
                return false;

            MarkRevoked(refreshToken, revokedReason);
            await _context.SaveChangesAsync();
            return true;
        }

        public async Task<int> RevokeAllByUserId(Guid userId, string? revokedReason = null)
        {
            var tokens = await Entities.Where(t => t.UserId == userId && t.RevokedAt == null).ToListAsync();
            foreach (var refreshToken in tokens)
                MarkRevoked(refreshToken, revokedReason);

            await _context.SaveChangesAsync();
            return tokens.Count;
        }

        private static void MarkRevoked(RefreshToken refreshToken, string? revokedReason)
        {
            refreshToken.RevokedAt = DateTimeOffset.UtcNow;
            refreshToken.RevokedReason = revokedReason;
        }
    }
}
