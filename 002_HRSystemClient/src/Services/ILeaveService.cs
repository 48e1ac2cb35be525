/*
 * Leave management calls: a dashboard, paged and filtered leave requests with create, update,
 * delete, approve and reject, bulk approval, balances and history, a monthly calendar and a
 * reports summary.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Leaves;

namespace HRSystem.Client.Services;

public interface ILeaveService
{
    Task<LeaveDashboardDto?> GetDashboardAsync();

    Task<PagedResult<LeaveRequestListDto>?> GetRequestsAsync(LeaveRequestFilterDto filter);
    Task<LeaveRequestDetailDto?> GetRequestByIdAsync(Guid id);
    Task<LeaveRequestDetailDto?> CreateRequestAsync(CreateLeaveRequestDto dto);
    Task<LeaveRequestDetailDto?> UpdateRequestAsync(UpdateLeaveRequestDto dto);
    Task<bool> DeleteRequestAsync(Guid id);
    Task<LeaveRequestDetailDto?> ApproveRequestAsync(Guid id);
    Task<LeaveRequestDetailDto?> RejectRequestAsync(Guid id);
    /// <summary>
    /// Takes a read-only list of ids and returns a non-nullable int, unlike the nullable single
    /// approve and reject results.
    /// </summary>
    Task<int> ApproveBulkAsync(IReadOnlyList<Guid> ids);

    Task<PagedResult<LeaveBalanceRowDto>?> GetBalancesAsync(LeaveBalanceFilterDto filter);
    Task<PagedResult<LeaveHistoryRowDto>?> GetHistoryAsync(LeaveHistoryFilterDto filter);

    /// <summary>
    /// The month is given as year and month integers, and departmentId is optional.
    /// </summary>
    Task<LeaveCalendarDto?> GetCalendarAsync(int year, int month, Guid? departmentId = null);

    /// <summary>
    /// Both range bounds are nullable, so either end can be left open.
    /// </summary>
    Task<LeaveReportsSummaryDto?> GetReportsSummaryAsync(DateOnly? from, DateOnly? to);
}
