/*
 * Declares async persistence for refresh tokens: lookup by token string, adding, updating, and
 * bulk revocation of a user's tokens that can record who revoked them.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IRefreshTokenRepository
{
    Task<RefreshToken?> GetByTokenAsync(string token);
    Task<RefreshToken> AddAsync(RefreshToken refreshToken);
    Task UpdateAsync(RefreshToken refreshToken);
    Task RevokeAllUserTokensAsync(Guid userId, string? revokedBy = null);
    Task RevokeOtherUserTokensAsync(Guid userId, string currentToken, string? revokedBy = null);
}
