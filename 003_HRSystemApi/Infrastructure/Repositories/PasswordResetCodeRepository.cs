/*
 * Handles password reset codes per user: storing new ones, finding the latest or the newest still
 * usable one, counting recent ones, and marking all unused ones as used.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Password reset codes, newest first per user.
/// </summary>
public class PasswordResetCodeRepository : IPasswordResetCodeRepository
{
    private readonly TenantDbContext _context;

    public PasswordResetCodeRepository(TenantDbContext context) => _context = context;

    private IQueryable<PasswordResetCode> Newest(Guid userId) =>
        _context.Set<PasswordResetCode>().Where(c => c.UserId == userId).OrderByDescending(c => c.CreatedAt);

    /// <summary>
    /// The newest code whatever its state, used or expired.
    /// </summary>
    public Task<PasswordResetCode?> GetLatestByUserIdAsync(Guid userId) => Newest(userId).FirstOrDefaultAsync();

    public Task<PasswordResetCode?> GetActiveByUserIdAsync(Guid userId)
    {
        var now = DateTime.UtcNow;
        // now is read once; a code expiring exactly at now is excluded.
        return Newest(userId).FirstOrDefaultAsync(c => !c.IsUsed && c.ExpiresAt > now);
    }

    public Task<int> CountRecentByUserIdAsync(Guid userId, TimeSpan lookback)
    {
        var since = DateTime.UtcNow - lookback;
        // Counts every code created within the window, used or not; a one-hour lookback counts
        // those created in the last hour.
        return _context.Set<PasswordResetCode>().CountAsync(c => c.UserId == userId && c.CreatedAt >= since);
    }

    public async Task<PasswordResetCode> AddAsync(PasswordResetCode code)
    {
        _context.Set<PasswordResetCode>().Add(code);
        await _context.SaveChangesAsync();
        return code;
    }

    public async Task UpdateAsync(PasswordResetCode code)
    {
        if (_context.Entry(code).State == EntityState.Detached)
            _context.Set<PasswordResetCode>().Update(code);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// ExecuteUpdateAsync runs one UPDATE in the database without SaveChanges; codes already loaded
    /// into this context keep their old IsUsed value in memory.
    /// </summary>
    public Task InvalidateUnusedForUserAsync(Guid userId) =>
        _context.Set<PasswordResetCode>()
            .Where(c => c.UserId == userId && !c.IsUsed)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.IsUsed, true));
}
