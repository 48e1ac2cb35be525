/*
 * Declares adding password history entries and reading a user's most recent ones, capped by take.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IPasswordHistoryRepository
{
    Task<List<PasswordHistory>> GetRecentByUserIdAsync(Guid userId, int take);
    Task AddAsync(PasswordHistory history);
}
