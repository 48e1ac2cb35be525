namespace HRSystem.Application.DTOs;

/// <summary>Upcoming company event for dashboard widget.</summary>
public record UpcomingEventDto(
    Guid Id,
    string Title,
    DateTime StartDate,
    DateTime EndDate,
    string TypeName,
    string? Color);

/// <summary>Recent activity for dashboard widget.</summary>
public record RecentActivityDto(
    Guid Id,
    string Action,
    string Entity,
    string? EntityId,
    string? Details,
    DateTime Timestamp,
    string? UserName);

/// <summary>Upcoming holiday for dashboard widget.</summary>
public record UpcomingHolidayDto(
    Guid Id,
    string Name,
    DateOnly Date,
    string TypeName,
    bool IsPaid);

/// <summary>Employee trend data point for charts.</summary>
public record EmployeeTrendDto(
    string Period,
    int HiredCount,
    int TerminatedCount,
    int NetChange);
