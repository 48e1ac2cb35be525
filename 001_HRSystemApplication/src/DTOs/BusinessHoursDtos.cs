namespace HRSystem.Application.DTOs;

// Business Hours DTOs
public record BusinessHoursDto(
    Guid Id,
    DayOfWeek DayOfWeek,
    string DayName,
    bool IsWorkingDay,
    TimeSpan? StartTime,
    TimeSpan? EndTime,
    TimeSpan? BreakStartTime,
    TimeSpan? BreakEndTime,
    TimeSpan? TotalWorkingHours
);

// Update Business Hours DTO
public record UpdateBusinessHoursDto(
    DayOfWeek DayOfWeek,
    bool IsWorkingDay,
    TimeSpan? StartTime,
    TimeSpan? EndTime,
    TimeSpan? BreakStartTime,
    TimeSpan? BreakEndTime
);

// Update All Business Hours DTO
public record UpdateAllBusinessHoursDto(
    List<UpdateBusinessHoursDto> BusinessHours
);
