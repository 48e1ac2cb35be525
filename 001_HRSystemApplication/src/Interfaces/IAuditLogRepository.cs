/*
 * Audit log storage: append an entry, fetch recent entries, get a queryable source for custom
 * filtering, and list distinct user id and name pairs.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IAuditLogRepository
{
    Task<AuditLog> AddAsync(AuditLog auditLog);
    Task<List<AuditLog>> GetRecentAsync(int count = 10);
    Task<IQueryable<AuditLog>> GetQueryableAsync();
    Task<List<(Guid UserId, string UserName)>> GetDistinctUsersAsync();
}
