/*
 * Adds employee-scoped reads for permission requests. The optional status filter uses the leave
 * request status enum and defaults to null.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IPermissionRequestRepository : IRepository<PermissionRequest>
{
    Task<List<PermissionRequest>> GetByEmployeeAsync(
        Guid employeeId,
        LeaveRequestStatus? status = null);
    Task<PermissionRequest?> GetByIdForEmployeeAsync(
        Guid id,
        Guid employeeId);
}
