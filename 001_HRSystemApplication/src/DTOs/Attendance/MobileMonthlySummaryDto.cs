namespace HRSystem.Application.DTOs.Attendance;

/// <summary>Présence et absences sur un mois (pour le dashboard mobile).</summary>
public record MobileMonthlySummaryDto(
    int Year,
    int Month,
    decimal PresentDays,
    int LateDays,
    int LeftEarlyDays,
    decimal AbsentDays,
    int HolidayDays = 0,
    decimal LeaveDays = 0m,
    decimal PendingDays = 0m,
    decimal WorkedHours = 0m);
