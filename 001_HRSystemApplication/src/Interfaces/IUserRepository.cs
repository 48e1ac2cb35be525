using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Every single-user lookup returns a nullable User, so callers must handle absence.
/// </summary>
public interface IUserRepository
{
    Task<User?> GetByEmailAsync(string email);
    Task<User?> GetByPhoneAsync(string phoneNumber);
    Task<User?> GetByEmployeeCodeAsync(string employeeCode);
    Task<User?> GetByIdAsync(Guid userId);
    Task<User?> GetByEmployeeIdAsync(Guid employeeId);
    Task<List<User>> GetAllAsync();
    Task<User> AddAsync(User user);
    Task UpdateAsync(User user);

    /// <summary>Updates password hash and security stamp for every employee account in the current tenant.</summary>
    Task<int> ResetAllPasswordsAsync(string passwordHash);
}
