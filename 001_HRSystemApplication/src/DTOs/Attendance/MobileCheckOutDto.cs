namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// طلب تسجيل الانصراف من الموبايل
/// </summary>
/// <param name="Latitude">خط العرض الحالي للموظف</param>
/// <param name="Longitude">خط الطول الحالي للموظف</param>
/// <param name="LocationLabel">وصف مختصر لموقع الانصراف (اختياري)</param>
/// <param name="DeviceInfo">معلومات الجهاز (اختياري)</param>
public record MobileCheckOutDto(
    double Latitude,
    double Longitude,
    string? LocationLabel = null,
    string? DeviceInfo = null,
    bool RequireInsideGeofence = true
);
