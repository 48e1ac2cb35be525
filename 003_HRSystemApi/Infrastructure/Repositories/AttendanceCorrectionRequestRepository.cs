/*
 * Correction requests on top of the generic repository: an employee's list, optionally filtered by
 * status and read without tracking, newest first; an id lookup that returns null for another
 * employee's request; and a check for a pending request on a date.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Employees' requests to correct an attendance day, newest first.
/// </summary>
public class AttendanceCorrectionRequestRepository : Repository<AttendanceCorrectionRequest>, IAttendanceCorrectionRequestRepository
{
    public AttendanceCorrectionRequestRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// A null status lists requests in every status.
    /// </summary>
    public Task<List<AttendanceCorrectionRequest>> GetByEmployeeAsync(Guid employeeId, LeaveRequestStatus? status = null) =>
        Set.AsNoTracking()
            .Where(r => r.EmployeeId == employeeId && (status == null || r.Status == status))
            .OrderByDescending(r => r.CreatedAt)
            .ToListAsync();

    /// <summary>
    /// This result is tracked, so changes to it can be saved.
    /// </summary>
    public Task<AttendanceCorrectionRequest?> GetByIdForEmployeeAsync(Guid id, Guid employeeId) =>
        Set.FirstOrDefaultAsync(r => r.Id == id && r.EmployeeId == employeeId);

    /// <summary>
    /// Only Pending requests count, so a new request for a date is possible once the earlier one is
    /// decided.
    /// </summary>
    public Task<bool> HasPendingForDateAsync(Guid employeeId, DateOnly date) =>
        Set.AnyAsync(r => r.EmployeeId == employeeId && r.Date == date && r.Status == LeaveRequestStatus.Pending);
}
