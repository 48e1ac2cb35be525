/*
 * How leave entitlement is granted; Accrual is an alias of Accrued's number.
 */
namespace HRSystem.Domain.Enums;

public enum EntitlementType
{
    Fixed = 0,
    Accrued = 1,
    Accrual = Accrued,
    Unlimited = 2,
}
