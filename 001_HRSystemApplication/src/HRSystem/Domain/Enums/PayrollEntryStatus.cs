/*
 * States of a payroll entry, from draft through calculated to paid.
 */
namespace HRSystem.Domain.Enums;

public enum PayrollEntryStatus
{
    Draft = 0,
    Pending = 1,
    Calculated = 2,
    Paid = 3,
}
