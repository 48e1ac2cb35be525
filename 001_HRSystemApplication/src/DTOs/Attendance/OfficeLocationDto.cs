/*
 * Records for reading, creating and updating office locations, each a named point with a radius in
 * metres.
 */
namespace HRSystem.Application.DTOs.Attendance;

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

/// <summary>
/// Radius defaults to 200; a new location starts active and not default.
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
/// Every field here is required, unlike creation, and Id picks the location.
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
