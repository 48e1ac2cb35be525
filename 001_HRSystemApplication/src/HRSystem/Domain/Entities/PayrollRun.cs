/*
 * A payroll run for one year and month. It has optional exact period dates, a status, run-wide
 * totals in one currency, notes, and the times it was processed and paid.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class PayrollRun : BaseEntity
{
    public int PeriodYear { get; set; }
    /// <summary>
    /// The month is a plain int, and no range check is made here.
    /// </summary>
    public int PeriodMonth { get; set; }
    public DateOnly? PeriodStartDate { get; set; }
    public DateOnly? PeriodEndDate { get; set; }
    public PayrollRunStatus Status { get; set; }
    public string Currency { get; set; } = string.Empty;
    /// <summary>
    /// These totals are stored fields; they are not summed from entries here.
    /// </summary>
    public decimal TotalGrossPay { get; set; }
    public decimal TotalAdditions { get; set; }
    public decimal TotalDeductions { get; set; }
    public decimal TotalNetPay { get; set; }
    public decimal TotalEmployerCost { get; set; }
    public string? Notes { get; set; }
    public DateTime? ProcessedAt { get; set; }
    public DateTime? PaidAt { get; set; }
}
