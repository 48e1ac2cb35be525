/*
 * Reduced form of the goal record that omits the description, employee position, priority display
 * text, assigner name and creation time.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Performance;

public record PerformanceGoalListDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    string EmployeeProfilePictureUrl,
    string EmployeeDepartment,
    string Title,
    GoalCategory Category,
    string CategoryDisplay,
    GoalPriority Priority,
    int Progress,
    DateOnly? DueDate,
    GoalStatus Status,
    string StatusDisplay
);
