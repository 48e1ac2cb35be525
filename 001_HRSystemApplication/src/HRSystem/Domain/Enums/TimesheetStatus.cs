/*
 * Timesheet states, from draft through approval to sent to payroll.
 */
namespace HRSystem.Domain.Enums;

public enum TimesheetStatus
{
    Draft = 0,
    Submitted = 1,
    Approved = 2,
    Rejected = 3,
    SentToPayroll = 4,
}
