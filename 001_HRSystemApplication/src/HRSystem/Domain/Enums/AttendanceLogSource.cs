/*
 * Numbers each source an attendance log can come from, with fixed values 0 to 4.
 */
namespace HRSystem.Domain.Enums;
public enum AttendanceLogSource
{
    MOBILE_APP = 0,
    WEB = 1,
    ADMIN = 2,
    SYSTEM = 3,
    Manual = 4
}
