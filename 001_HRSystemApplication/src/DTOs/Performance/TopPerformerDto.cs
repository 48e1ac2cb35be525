namespace HRSystem.Application.DTOs.Performance;

/// <summary>
/// Top performer information for dashboard display
/// </summary>
public record TopPerformerDto(
    /// <summary>
    /// Employee ID
    /// </summary>
    Guid EmployeeId,

    /// <summary>
    /// Employee full name
    /// </summary>
    string EmployeeName,

    /// <summary>
    /// Employee position
    /// </summary>
    string EmployeePosition,

    /// <summary>
    /// Employee department
    /// </summary>
    string EmployeeDepartment,

    /// <summary>
    /// Employee profile picture URL
    /// </summary>
    string? ProfilePictureUrl,

    /// <summary>
    /// Performance score
    /// </summary>
    decimal Score,

    /// <summary>
    /// Score badge
    /// </summary>
    string ScoreBadge,

    /// <summary>
    /// Number of reviews
    /// </summary>
    int ReviewCount
);
