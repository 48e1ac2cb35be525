
namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Omitted trailing arguments give a 200-metre radius, active, and not the default.
/// </summary>
public record CreateOfficeLocationDto(
    string   Name,
    string   Address,
    double   Latitude,
    double   Longitude,
    double   RadiusMeters = 200,
    bool     IsActive     = true,
    bool     IsDefault    = false
);

/// <summary>
/// No defaults here, so every field must be supplied on update.
/// </summary>
public record UpdateOfficeLocationDto(
    Guid     Id,
    string   Name,
    string   Address,
    double   Latitude,
    double   Longitude,
    double   RadiusMeters,
    bool     IsActive,
    bool     IsDefault
);
