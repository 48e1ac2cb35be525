/*
 * Gender values, each stored under an explicit number.
 */
namespace HRSystem.Domain.Enums;

public enum Gender
{
    Male = 0,
    Female = 1,
    Other = 2,
}
