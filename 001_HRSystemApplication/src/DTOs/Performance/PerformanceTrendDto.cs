namespace HRSystem.Application.DTOs.Performance;

/// <summary>
/// Performance trend data for a specific period
/// </summary>
public record PerformanceTrendDto(
    /// <summary>
    /// Time period
    /// </summary>
    string Period,

    /// <summary>
    /// Average score for this period
    /// </summary>
    decimal AverageScore,

    /// <summary>
    /// Number of reviews in this period
    /// </summary>
    int TotalReviews
);
