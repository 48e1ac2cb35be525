using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Leave request repository — extends generic <see cref="IRepository{T}"/> with detail-rich queries
/// used by services that need joined employee/type/reviewer data.
/// </summary>
public interface ILeaveRequestRepository : IRepository<LeaveRequest>
{
    /// <summary>Returns paged list with employee/type/reviewer hydrated for grid rendering.</summary>
    Task<PagedResult<LeaveRequest>> GetPagedAsync(LeaveRequestFilterDto filter);

    /// <summary>Returns single request with all detail navigations populated, or null.</summary>
    Task<LeaveRequest?> GetByIdWithDetailsAsync(Guid id);

    /// <summary>Returns requests overlapping the given month (any status), for calendar consumption.</summary>
    Task<List<LeaveRequest>> GetOverlappingMonthAsync(int year, int month, Guid? departmentId = null);

    /// <summary>Pending requests newest-first, taking at most <paramref name="take"/>. Used for dashboards.</summary>
    Task<List<LeaveRequest>> GetRecentPendingAsync(int take);

    /// <summary>Counts requests grouped by status, optionally restricted to requests overlapping a date range.</summary>
    Task<Dictionary<LeaveRequestStatus, int>> CountByStatusAsync(DateOnly? rangeStart = null, DateOnly? rangeEnd = null);

    /// <summary>Sums business days for approved requests bounded by the given date range (used by reports).</summary>
    Task<int> SumApprovedBusinessDaysAsync(DateOnly rangeStart, DateOnly rangeEnd);

    /// <summary>Paged raw request history grouped by employee.</summary>
    Task<PagedResult<LeaveRequest>> GetHistoryPagedAsync(LeaveHistoryFilterDto filter);

    /// <summary>
    /// Approved requests overlapping the input range, returned with eager-loaded employee/type/reviewer/handover.
    /// Used by <c>GetCalendarAsync</c> so the service can project day items without N+1.
    /// </summary>
    Task<List<LeaveRequest>> GetOverlappingRangeWithDetailsAsync(
        DateOnly rangeStart,
        DateOnly rangeEnd,
        LeaveRequestStatus? status);

    /// <summary>
    /// Requests for one employee. Pass a status to narrow the list. For on-leave checks, use
    /// GetApprovedOverlappingForEmployeeAsync below instead, because it is fixed to approved
    /// requests and bounded by a date range.
    /// </summary>
    Task<List<LeaveRequest>> GetByEmployeeAsync(Guid employeeId, LeaveRequestStatus? status = null);

    /// <summary>
    /// Approved requests for an employee whose date range overlaps the supplied range.
    /// Used by attendance for on-approved-leave detection.
    /// </summary>
    Task<List<LeaveRequest>> GetApprovedOverlappingForEmployeeAsync(
        Guid employeeId,
        DateOnly rangeStart,
        DateOnly rangeEnd);
}
