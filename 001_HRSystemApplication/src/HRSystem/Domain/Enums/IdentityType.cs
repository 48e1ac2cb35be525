/*
 * Identity document kinds; DriversLicense is an alias of DriverLicense's number.
 */
namespace HRSystem.Domain.Enums;

public enum IdentityType
{
    NationalId = 0,
    Passport = 1,
    DriverLicense = 2,
    DriversLicense = DriverLicense,
    ResidencePermit = 3,
}
