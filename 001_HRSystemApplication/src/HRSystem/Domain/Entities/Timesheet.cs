/*
 * Totals one employee's attendance for a pay period into hours and day counts. It carries the
 * approval or rejection state and the time it was sent to payroll, and derives attendance and
 * lateness percentages from the stored totals.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class Timesheet : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public DateOnly PeriodStart { get; set; }
    public DateOnly PeriodEnd { get; set; }
    public decimal TotalWorkHours { get; set; }
    public decimal LateHours { get; set; }
    public decimal OvertimeHours { get; set; }
    public decimal EarlyDepartureHours { get; set; }
    public decimal PresentDays { get; set; }
    public decimal AbsentDays { get; set; }
    public decimal LeaveDays { get; set; }
    public decimal UnpaidLeaveDays { get; set; }
    public decimal PendingDays { get; set; }
    public int HolidayDays { get; set; }
    public int MissingCheckoutDays { get; set; }
    public TimesheetStatus Status { get; set; }
    public Guid? ApprovedByUserId { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public string? RejectionReason { get; set; }
    public DateTime? SentToPayrollAt { get; set; }
    public string? Notes { get; set; }

    /// <summary>Present days as a share of the days that called for attendance.</summary>
    public decimal AttendancePercentage
    {
        get
        {
            // Leave, unpaid leave and holiday days are left out of the denominator. Example: 18
            // present, 1 absent, 1 pending gives 18 × 100 / 20 = 90.00; all three at zero gives 0
            // instead of dividing by zero.
            var expected = PresentDays + AbsentDays + PendingDays;
            return expected == 0 ? 0 : Math.Round(PresentDays * 100 / expected, 2);
        }
    }

    /// <summary>Late hours as a share of the hours worked.</summary>
    public decimal LatePercentage => TotalWorkHours == 0 ? 0 : Math.Round(LateHours * 100 / TotalWorkHours, 2);
}
