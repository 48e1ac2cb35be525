/*
 * Appends audit entries and reads them back, without tracking, together with their user and that
 * user's employee. GetQueryableAsync returns the query before it runs, so callers can add their
 * own filters, sorting and paging. GetDistinctUsersAsync builds a name list of the users who
 * appear in the log.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Audit entries, read with their user and the user's employee.
/// </summary>
public class AuditLogRepository : IAuditLogRepository
{
    private readonly TenantDbContext _context;

    public AuditLogRepository(TenantDbContext context) => _context = context;

    private IQueryable<AuditLog> WithUsers =>
        _context.Set<AuditLog>().AsNoTracking().Include(a => a.User).ThenInclude(u => u!.Employee);

    public async Task<AuditLog> AddAsync(AuditLog auditLog)
    {
        _context.Set<AuditLog>().Add(auditLog);
        await _context.SaveChangesAsync();
        return auditLog;
    }

    public Task<List<AuditLog>> GetRecentAsync(int count = 10) =>
        WithUsers.OrderByDescending(a => a.Timestamp).Take(count).ToListAsync();

    public Task<IQueryable<AuditLog>> GetQueryableAsync() => Task.FromResult(WithUsers);

    /// <summary>
    /// userIds is never materialised on its own; EF folds it into the user query as a subquery. The
    /// display name is the employee's trimmed full name, else the email, else "Unknown", and the
    /// list is sorted by that name.
    /// </summary>
    public async Task<List<(Guid UserId, string UserName)>> GetDistinctUsersAsync()
    {
        var userIds = _context.Set<AuditLog>().Select(a => a.UserId).Distinct();
        var users = await _context.Set<User>().AsNoTracking()
            .Include(u => u.Employee)
            .Where(u => userIds.Contains(u.Id))
            .ToListAsync();
        return users
            .Select(u => (u.Id, u.Employee != null ? u.Employee.FullName.Trim() : u.Email ?? "Unknown"))
            .OrderBy(u => u.Item2)
            .ToList();
    }
}
