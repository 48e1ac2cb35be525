/*
 * Carries what is needed to submit a new leave request for one employee; IsHalfDay defaults to
 * false, so requests are full-day unless set.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Leaves;

public record CreateLeaveRequestDto(
    Guid EmployeeId,
    DateOnly StartDate,
    DateOnly EndDate,
    LeaveCategory Category,
    string Reason,
    bool IsHalfDay = false
);
