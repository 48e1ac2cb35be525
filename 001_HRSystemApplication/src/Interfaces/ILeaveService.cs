/*
 * Declares the leave operations the application exposes: a dashboard, paged request listing,
 * single-request lookup, create, update and delete, approve and reject, bulk approval, balances,
 * history, a month calendar and a reports summary. Every call is asynchronous and wraps its
 * payload in Result, so callers check the outcome before reading the value.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Leaves;

namespace HRSystem.Application.Interfaces;

public interface ILeaveService
{
    Task<Result<LeaveDashboardDto>> GetDashboardAsync();

    Task<Result<PagedResult<LeaveRequestListDto>>> GetRequestsPagedAsync(LeaveRequestFilterDto filter);
    Task<Result<LeaveRequestDetailDto>> GetRequestByIdAsync(Guid id);
    Task<Result<LeaveRequestDetailDto>> CreateRequestAsync(CreateLeaveRequestDto dto);
    Task<Result<LeaveRequestDetailDto>> UpdateRequestAsync(UpdateLeaveRequestDto dto);
    Task<Result<bool>> DeleteRequestAsync(Guid id);
    /// <summary>
    /// Approve and reject take the reviewer's user id as a separate argument from the request id.
    /// </summary>
    Task<Result<LeaveRequestDetailDto>> ApproveRequestAsync(Guid id, Guid reviewerUserId);
    Task<Result<LeaveRequestDetailDto>> RejectRequestAsync(Guid id, Guid reviewerUserId);
    /// <summary>
    /// Bulk approval returns an int in its Result, not the details of each request.
    /// </summary>
    Task<Result<int>> ApproveBulkAsync(IReadOnlyList<Guid> ids, Guid reviewerUserId);

    Task<Result<PagedResult<LeaveBalanceRowDto>>> GetBalancesPagedAsync(LeaveBalanceFilterDto filter);

    /// <summary>Paged raw request history with per-category counters.</summary>
    Task<Result<PagedResult<LeaveHistoryRowDto>>> GetHistoryPagedAsync(LeaveHistoryFilterDto filter);

    /// <summary>Month-grid projection of approved leaves with department filtering.</summary>
    Task<Result<LeaveCalendarDto>> GetCalendarAsync(int year, int month, Guid? departmentId = null);

    /// <summary>Headline metrics + 30-day buckets + per-department breakdown + recent activity.</summary>
    Task<Result<LeaveReportsSummaryDto>> GetReportsSummaryAsync(DateOnly? from, DateOnly? to);
}
