namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Record equality compares every field, timestamps included, so differing CreatedAt values make
/// locations unequal.
/// </summary>
public record OfficeLocationDto(
    Guid Id,
    string Name,
    string Address,
    double Latitude,
    double Longitude,
    double RadiusMeters,
    bool IsActive,
    bool IsDefault,
    DateTime CreatedAt,
    DateTime? UpdatedAt);
