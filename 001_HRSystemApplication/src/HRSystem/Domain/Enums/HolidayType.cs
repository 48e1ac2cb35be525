namespace HRSystem.Domain.Enums;

public enum HolidayType
{
    Public = 0,
    Company = 1,
    Religious = 2,
}
