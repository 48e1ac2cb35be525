/*
 * Declares the mobile request operations for one employee: listing their own requests, leave type
 * options, a balance preview, and submitting leave, permission or attendance correction requests.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Requests;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IMobileRequestService
{
    Task<Result<PagedResult<MobileRequestListItemDto>>> GetMyRequestsAsync(Guid employeeId, MobileRequestFilterDto filter);
    Task<Result<List<MobileLeaveTypeOptionDto>>> GetLeaveTypesAsync(Guid employeeId);
    /// <summary>
    /// The preview takes a leave category and a start and end date, not a leave type id.
    /// </summary>
    Task<Result<MobileLeaveBalancePreviewDto>> PreviewLeaveAsync(Guid employeeId, LeaveCategory category, DateOnly startDate, DateOnly endDate);

    /// <summary>
    /// All three create calls return the same submit result DTO.
    /// </summary>
    Task<Result<MobileRequestSubmitResultDto>> CreateLeaveAsync(Guid employeeId, CreateMobileLeaveRequestDto dto);
    Task<Result<MobileRequestSubmitResultDto>> CreatePermissionAsync(Guid employeeId, CreateMobilePermissionRequestDto dto);
    Task<Result<MobileRequestSubmitResultDto>> CreateAttendanceCorrectionAsync(Guid employeeId, CreateMobileAttendanceCorrectionDto dto);
}
