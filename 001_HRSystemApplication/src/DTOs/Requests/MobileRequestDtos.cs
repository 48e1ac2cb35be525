/*
 * Records that carry mobile request data between clients and the application layer, covering the
 * request list, its filter, the create payloads and leave balance views. They hold no logic; enum
 * values come from the domain enums namespace.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Requests;

/// <summary>
/// Pairs each enum value with a name string and the date with a display string, so a client can
/// show text without formatting it itself.
/// </summary>
public record MobileRequestListItemDto(
    Guid Id,
    MobileRequestType RequestType,
    string RequestTypeName,
    string Title,
    LeaveRequestStatus Status,
    string StatusName,
    string DurationDisplay,
    string PeriodDisplay,
    DateTime RequestedOn,
    string RequestedOnDisplay);

/// <summary>
/// Every field has a default, so an empty filter means page 1, 20 items, with no status or type
/// set.
/// </summary>
public record MobileRequestFilterDto(
    LeaveRequestStatus? Status = null,
    MobileRequestType? RequestType = null,
    int Page = 1,
    int PageSize = 20);

public record CreateMobilePermissionRequestDto(
    DateOnly Date,
    TimeSpan FromTime,
    TimeSpan ToTime,
    string? Reason = null);

/// <summary>
/// Both times are nullable, so a correction can carry only a check-in or only a check-out time.
/// </summary>
public record CreateMobileAttendanceCorrectionDto(
    DateOnly Date,
    TimeSpan? CheckInTime,
    TimeSpan? CheckOutTime,
    string? Reason = null);

public record CreateMobileLeaveRequestDto(
    LeaveCategory LeaveType,
    DateOnly StartDate,
    DateOnly EndDate,
    string? Reason = null,
    Guid? AttachmentDocumentId = null);

public record MobileLeaveTypeOptionDto(
    LeaveCategory Category,
    string Name,
    decimal RemainingBalance,
    decimal Entitled,
    decimal Used,
    decimal Pending);

public record MobileLeaveBalancePreviewDto(
    LeaveCategory Category,
    string CategoryName,
    DateOnly StartDate,
    DateOnly EndDate,
    int TotalDays,
    decimal RemainingBalance,
    decimal BalanceAfterRequest,
    bool HasSufficientBalance);
