/*
 * Positional record that carries one leave request with its employee display fields, dates, day
 * count, reason, creation time and review data.
 */
using System;

namespace HRSystem.Application.DTOs.Leaves;

/// <summary>
/// Balance appears twice, as RemainingBalance text and as BalanceUsed and BalanceTotal integers;
/// ReviewedByUserId and ReviewedAt are nullable.
/// </summary>
public record LeaveRequestDetailDto(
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
    string Status,
    string Reason,
    int BalanceUsed,
    int BalanceTotal,
    DateTime CreatedAt,
    Guid? ReviewedByUserId,
    string ReviewedByName,
    DateTime? ReviewedAt
);
