/*
 * Kinds of mobile request: leave, permission or attendance correction.
 */
namespace HRSystem.Domain.Enums;

public enum MobileRequestType
{
    Leave = 0,
    Permission = 1,
    AttendanceCorrection = 2,
}
