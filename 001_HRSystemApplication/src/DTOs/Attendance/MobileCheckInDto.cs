/*
 * Mobile check-in request with coordinates and optional label and device info; unless set,
 * verification defaults to GPS and the geofence is required.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

public record MobileCheckInDto(
    double Latitude,
    double Longitude,
    string? LocationLabel = null,
    string? DeviceInfo = null,
    AttendanceVerificationMethod VerificationMethod = AttendanceVerificationMethod.GPS,
    bool RequireInsideGeofence = true);
