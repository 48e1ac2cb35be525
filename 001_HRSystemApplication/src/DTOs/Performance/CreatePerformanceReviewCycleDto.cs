using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Performance;

/// <summary>Request payload for creating (or previewing) a performance review cycle.</summary>
public record CreatePerformanceReviewCycleDto
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public DateOnly StartDate { get; init; }
    public DateOnly EndDate { get; init; }

    /// <summary>Limits the cycle to one department; null takes in every department.</summary>
    public Guid? DepartmentId { get; init; }
    public ReviewerAssignment ReviewerAssignment { get; init; }
}
