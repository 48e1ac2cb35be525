using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Performance;

/// <summary>A new goal always starts at 0% and NotStarted, so neither is part of the request.</summary>
public record CreatePerformanceGoalDto
{
    public Guid EmployeeId { get; init; }
    public string Title { get; init; } = string.Empty;
    public string? Description { get; init; }
    public GoalCategory Category { get; init; }
    public GoalPriority Priority { get; init; }
    public DateOnly DueDate { get; init; }
}

/// <summary>A null Status keeps the stored one.</summary>
public record UpdatePerformanceGoalDto
{
    public string Title { get; init; } = string.Empty;
    public string? Description { get; init; }
    public GoalCategory Category { get; init; }
    public GoalPriority Priority { get; init; }
    public DateOnly DueDate { get; init; }
    public int Progress { get; init; }
    public GoalStatus? Status { get; init; }
}

public record PerformanceGoalFilterDto
{
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
    public string? SearchTerm { get; init; }
    public Guid? EmployeeId { get; init; }
    public Guid? DepartmentId { get; init; }
    public GoalStatus? Status { get; init; }
    public GoalCategory? Category { get; init; }
    public DateOnly? DueDateFrom { get; init; }
    public DateOnly? DueDateTo { get; init; }
}

/// <summary>The slider's new progress, 0 to 100.</summary>
public record UpdateGoalProgressDto
{
    public int Progress { get; init; }
}
