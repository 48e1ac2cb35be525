/*
 * Ways attendance is verified; GPS, numbered zero, is the only member.
 */
namespace HRSystem.Domain.Enums;

public enum AttendanceVerificationMethod
{
    GPS = 0,
}
