using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Performance;

/// <summary>Request payload for updating a performance review cycle.</summary>
public record UpdatePerformanceReviewCycleDto
{
    /// <summary>Cycle name.</summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>Cycle description.</summary>
    public string? Description { get; init; }

    /// <summary>Cycle start date.</summary>
    public DateOnly StartDate { get; init; }

    /// <summary>Cycle end date.</summary>
    public DateOnly EndDate { get; init; }

    /// <summary>Cycle status.</summary>
    public ReviewCycleStatus Status { get; init; }
}
