/*
 * Positional record that carries one leave request's summary fields, with no reason or review
 * data.
 */
using System;

namespace HRSystem.Application.DTOs.Leaves;

/// <summary>
/// Its fields match the detail record's first sixteen, in the same order and types.
/// </summary>
public record LeaveRequestListDto(
    Guid Id,
    Guid EmployeeId,
    string Name,
    string EmployeeCode,
    string JobTitle,
    string PhotoPath,
    string Initials,
    bool HasPhoto,
    string Department,
    string LeaveType,
    string Period,
    DateOnly StartDate,
    DateOnly EndDate,
    int Days,
    string RemainingBalance,
    string Status
);
