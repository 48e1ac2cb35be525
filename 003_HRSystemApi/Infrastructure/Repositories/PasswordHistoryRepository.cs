/*
 * Keeps earlier password entries per user: each new entry is saved at once, and reads return a
 * user's most recent entries, newest first.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Earlier password hashes of each user, newest first.
/// </summary>
public class PasswordHistoryRepository : IPasswordHistoryRepository
{
    private readonly TenantDbContext _context;

    public PasswordHistoryRepository(TenantDbContext context) => _context = context;

    /// <summary>
    /// Untracked; at most take entries come back, fewer when the user has fewer.
    /// </summary>
    public Task<List<PasswordHistory>> GetRecentByUserIdAsync(Guid userId, int take) =>
        _context.Set<PasswordHistory>().AsNoTracking()
            .Where(h => h.UserId == userId)
            .OrderByDescending(h => h.CreatedAt)
            .Take(take)
            .ToListAsync();

    public async Task AddAsync(PasswordHistory history)
    {
        _context.Set<PasswordHistory>().Add(history);
        await _context.SaveChangesAsync();
    }
}
