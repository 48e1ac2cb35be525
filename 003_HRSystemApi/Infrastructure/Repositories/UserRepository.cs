/*
 * Reads and writes login accounts in the tenant context. Every read goes through one tracked query
 * that skips soft-deleted users and loads the employee and role links. The password reset writes
 * to all active users in one bulk UPDATE.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Login accounts that are not deleted, always with their employee and roles.
/// </summary>
public class UserRepository : IUserRepository
{
    private readonly TenantDbContext _context;

    public UserRepository(TenantDbContext context) => _context = context;

    /// <summary>
    /// The !IsDeleted filter is applied here, so a soft-deleted account is never found by email,
    /// phone, code or id.
    /// </summary>
    private IQueryable<User> Users => _context.Set<User>()
        .Include(u => u.Employee)
        .Include(u => u.UserRoles).ThenInclude(ur => ur.Role)
        .Where(u => !u.IsDeleted);

    public Task<User?> GetByEmailAsync(string email) => Users.FirstOrDefaultAsync(u => u.Email == email);

    public Task<User?> GetByPhoneAsync(string phoneNumber) => Users.FirstOrDefaultAsync(u => u.PhoneNumber == phoneNumber);

    public Task<User?> GetByEmployeeCodeAsync(string employeeCode) =>
        Users.FirstOrDefaultAsync(u => u.EmployeeCode == employeeCode);

    public Task<User?> GetByIdAsync(Guid userId) => Users.FirstOrDefaultAsync(u => u.Id == userId);

    public Task<User?> GetByEmployeeIdAsync(Guid employeeId) => Users.FirstOrDefaultAsync(u => u.EmployeeId == employeeId);

    public Task<List<User>> GetAllAsync() => Users.OrderBy(u => u.Email).ToListAsync();

    public async Task<User> AddAsync(User user)
    {
        _context.Set<User>().Add(user);
        await _context.SaveChangesAsync();
        return user;
    }

    public async Task UpdateAsync(User user)
    {
        // A detached user is attached as modified; a tracked one is just saved.
        if (_context.Entry(user).State == EntityState.Detached)
            _context.Set<User>().Update(user);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// One UPDATE sets the same hash for every user not deleted and returns the row count. Users
    /// already loaded in the context keep their old values in memory.
    /// </summary>
    public Task<int> ResetAllPasswordsAsync(string passwordHash)
    {
        var now = DateTime.UtcNow;
        return _context.Set<User>().Where(u => !u.IsDeleted).ExecuteUpdateAsync(s => s
            .SetProperty(u => u.PasswordHash, passwordHash)
            .SetProperty(u => u.UpdatedAt, now));
    }
}
