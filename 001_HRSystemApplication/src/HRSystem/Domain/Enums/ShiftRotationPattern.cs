/*
 * How often a shift rotates: fixed, weekly, biweekly or monthly.
 */
namespace HRSystem.Domain.Enums;

public enum ShiftRotationPattern
{
    Fixed = 0,
    Weekly = 1,
    Biweekly = 2,
    Monthly = 3,
}
