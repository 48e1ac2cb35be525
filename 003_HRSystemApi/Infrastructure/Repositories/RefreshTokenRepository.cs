/*
 * Stores and revokes refresh tokens through the tenant context. Lookups load the owning user. Adds
 * and updates save at once. Revocation sends one bulk UPDATE to the database and bypasses the
 * change tracker.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Refresh tokens, found by their token string together with their user.
/// </summary>
public class RefreshTokenRepository : IRefreshTokenRepository
{
    private readonly TenantDbContext _context;

    public RefreshTokenRepository(TenantDbContext context) => _context = context;

    public Task<RefreshToken?> GetByTokenAsync(string token) =>
        _context.Set<RefreshToken>().Include(t => t.User).FirstOrDefaultAsync(t => t.Token == token);

    public async Task<RefreshToken> AddAsync(RefreshToken refreshToken)
    {
        _context.Set<RefreshToken>().Add(refreshToken);
        await _context.SaveChangesAsync();
        return refreshToken;
    }

    /// <summary>
    /// A token already tracked by this context is just saved. A detached one is attached as
    /// modified first.
    /// </summary>
    public async Task UpdateAsync(RefreshToken refreshToken)
    {
        if (_context.Entry(refreshToken).State == EntityState.Detached)
            _context.Set<RefreshToken>().Update(refreshToken);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Revokes every token of the user, including the one in use now.
    /// </summary>
    public Task RevokeAllUserTokensAsync(Guid userId, string? revokedBy = null) =>
        RevokeAsync(_context.Set<RefreshToken>().Where(t => t.UserId == userId));

    /// <summary>
    /// Revokes every token of the user except currentToken.
    /// </summary>
    public Task RevokeOtherUserTokensAsync(Guid userId, string currentToken, string? revokedBy = null) =>
        RevokeAsync(_context.Set<RefreshToken>().Where(t => t.UserId == userId && t.Token != currentToken));

    /// <summary>
    /// Only tokens not yet revoked get the timestamp, so earlier revocation times stay. All rows
    /// share one timestamp. Entities already loaded in the context are not refreshed.
    /// </summary>
    private static Task RevokeAsync(IQueryable<RefreshToken> tokens)
    {
        var now = DateTime.UtcNow;
        return tokens.Where(t => t.RevokedAt == null).ExecuteUpdateAsync(s => s.SetProperty(t => t.RevokedAt, now));
    }
}
