/*
 * An office given by a map point with a radius in meters around it, flagged as default and as
 * active or not.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class OfficeLocation : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Address { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double RadiusMeters { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
}
