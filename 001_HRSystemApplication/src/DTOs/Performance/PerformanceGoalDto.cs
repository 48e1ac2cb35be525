/*
 * Immutable record holding one performance goal together with flattened employee details and a
 * display string beside each of the category, priority and status enums.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Performance;

public record PerformanceGoalDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    string EmployeeProfilePictureUrl,
    string EmployeeDepartment,
    string EmployeePosition,
    string Title,
    string Description,
    GoalCategory Category,
    string CategoryDisplay,
    GoalPriority Priority,
    string PriorityDisplay,
    DateOnly? DueDate,
    int Progress,
    GoalStatus Status,
    string StatusDisplay,
    string AssignedByEmployeeName,
    DateTime CreatedAt
);
