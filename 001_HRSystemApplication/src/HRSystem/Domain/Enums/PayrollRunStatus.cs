/*
 * Lifecycle of a payroll run: draft, processed, finalized, paid or cancelled.
 */
namespace HRSystem.Domain.Enums;

public enum PayrollRunStatus
{
    Draft = 0,
    Processed = 1,
    Finalized = 2,
    Paid = 3,
    Cancelled = 4,
}
