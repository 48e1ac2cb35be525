/*
 * Repository for attendance correction requests, adding per-employee lookups and a check for a
 * pending request on one date.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IAttendanceCorrectionRequestRepository : IRepository<AttendanceCorrectionRequest>
{
    /// <summary>
    /// The optional status filter is typed with the LeaveRequestStatus enum.
    /// </summary>
    Task<List<AttendanceCorrectionRequest>> GetByEmployeeAsync(Guid employeeId, LeaveRequestStatus? status = null);
    Task<AttendanceCorrectionRequest?> GetByIdForEmployeeAsync(Guid id, Guid employeeId);
    Task<bool> HasPendingForDateAsync(Guid employeeId, DateOnly date);
}
