/*
 * Whether a pay component is an earning, a deduction or an employer cost.
 */
namespace HRSystem.Domain.Enums;

public enum ComponentType
{
    Earning = 0,
    Deduction = 1,
    EmployerCost = 2,
}
