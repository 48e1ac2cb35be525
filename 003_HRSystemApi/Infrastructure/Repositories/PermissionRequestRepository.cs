/*
 * Reads permission requests: all of one employee's, optionally in one status, or a single request
 * checked against its owner.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Employees' requests for a few hours' permission on one day, newest first.
/// </summary>
public class PermissionRequestRepository : Repository<PermissionRequest>, IPermissionRequestRepository
{
    public PermissionRequestRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// A null status returns requests in every status; newest created first.
    /// </summary>
    public Task<List<PermissionRequest>> GetByEmployeeAsync(Guid employeeId, LeaveRequestStatus? status = null) =>
        Set.AsNoTracking()
            .Where(r => r.EmployeeId == employeeId && (status == null || r.Status == status))
            .OrderByDescending(r => r.CreatedAt)
            .ToListAsync();

    /// <summary>
    /// Matches on both ids, so a request belonging to another employee gives null; the result is
    /// tracked, so changes to it can be saved.
    /// </summary>
    public Task<PermissionRequest?> GetByIdForEmployeeAsync(Guid id, Guid employeeId) =>
        Set.FirstOrDefaultAsync(r => r.Id == id && r.EmployeeId == employeeId);
}
