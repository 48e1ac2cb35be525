/*
 * A typed amount for one employee, dated by EffectiveDate and given with a reason.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class PayrollAdjustment : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    /// <summary>
    /// This id is nullable, so an adjustment can exist before it is tied to a payroll run.
    /// </summary>
    public Guid? PayrollRunId { get; set; }
    public PayrollAdjustmentType AdjustmentType { get; set; }
    public decimal Amount { get; set; }
    public DateOnly EffectiveDate { get; set; }
    public string Reason { get; set; } = string.Empty;
}
