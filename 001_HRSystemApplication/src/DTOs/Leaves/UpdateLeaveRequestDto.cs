/*
 * Carries the editable fields of an existing leave request, identified by Id; IsHalfDay defaults
 * to false, as on creation.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Leaves;

public record UpdateLeaveRequestDto(
    Guid Id,
    DateOnly StartDate,
    DateOnly EndDate,
    LeaveCategory Category,
    string Reason,
    bool IsHalfDay = false
);
