/*
 * Marital status values, each with an explicit number.
 */
namespace HRSystem.Domain.Enums;

public enum MaritalStatus
{
    Single = 0,
    Married = 1,
    Divorced = 2,
    Widowed = 3,
}
