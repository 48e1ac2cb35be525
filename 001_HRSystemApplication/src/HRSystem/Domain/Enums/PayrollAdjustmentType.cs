/*
 * Whether a payroll adjustment adds a bonus or makes a deduction.
 */
namespace HRSystem.Domain.Enums;

public enum PayrollAdjustmentType
{
    Bonus = 0,
    Deduction = 1,
}
