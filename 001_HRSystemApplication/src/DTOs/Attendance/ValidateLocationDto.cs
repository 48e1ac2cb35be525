/*
 * Coordinates to check, and the result of checking them against allowed office areas.
 */
namespace HRSystem.Application.DTOs.Attendance;

public record ValidateLocationDto(double Latitude, double Longitude);

/// <summary>
/// Office fields and distance are nullable, so a result can carry the coordinates with no office
/// attached.
/// </summary>
public record LocationValidationResultDto(
    bool IsInsideAllowedArea,
    bool GpsActive,
    Guid? OfficeLocationId,
    string? OfficeLocationName,
    string? Address,
    double? DistanceMeters,
    double Latitude,
    double Longitude);
