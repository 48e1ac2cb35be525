using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Requests;

/// <summary>
/// Each request carries its enum values alongside ready-made display texts.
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
/// Paging defaults to the first page, numbered from 1, with 20 items per page.
/// </summary>
public record MobileRequestFilterDto(
    LeaveRequestStatus? Status = null,
    MobileRequestType? RequestType = null,
    int Page = 1,
    int PageSize = 20);
