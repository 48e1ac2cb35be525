/*
 * Holiday kinds; Public, numbered zero, is the only member.
 */
namespace HRSystem.Domain.Enums;

public enum HolidayType
{
    Public = 0,
}
