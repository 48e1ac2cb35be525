/*
 * Immutable positional record describing one submitted request, with its identifier, title and
 * preformatted period and duration text.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Requests;

/// <summary>
/// Both enum fields, RequestType and Status, are each followed by a matching string name field.
/// </summary>
public record MobileRequestSubmitResultDto(
    Guid Id,
    MobileRequestType RequestType,
    string RequestTypeName,
    string Title,
    string PeriodDisplay,
    string DurationDisplay,
    LeaveRequestStatus Status,
    string StatusName);
