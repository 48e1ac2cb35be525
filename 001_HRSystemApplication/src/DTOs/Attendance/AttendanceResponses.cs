using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// نتيجة تسجيل الدخول من الموبايل
/// </summary>
public record MobileCheckInResultDto(
    Guid AttendanceLogId,
    DateOnly Date,
    TimeSpan CheckInTime,
    string CheckInTimeDisplay,        // Pre-formatted: "09:15 ص"
    string DateDisplay,               // Pre-formatted: "الأحد، 05/01/2026"
    string? LocationName,
    string? DeviceInfo,
    string? VerifiedBy,
    AttendanceStatus Status,
    string StatusName,                // Pre-formatted: "متأخر"
    int LateMinutes                   // 0 إذا حضر في الوقت
);

/// <summary>
/// نتيجة تسجيل الانصراف من الموبايل
/// </summary>
public record MobileCheckOutResultDto(
    Guid AttendanceLogId,
    DateOnly Date,
    TimeSpan CheckInTime,
    TimeSpan CheckOutTime,
    string CheckOutTimeDisplay,       // Pre-formatted: "05:12 م"
    string? WorkingHoursDisplay,      // Pre-formatted: "7.95 ساعة"
    double? WorkingHours,             // Keep raw for calculations if needed
    string? LocationName,
    AttendanceStatus Status,
    string StatusName,                // Pre-formatted: "قبل الموعد"
    int EarlyDepartureMinutes,        // 0 إذا لم تغادر مبكراً
    int OvertimeMinutes               // 0 إذا لم تكن هناك إضافي
);
