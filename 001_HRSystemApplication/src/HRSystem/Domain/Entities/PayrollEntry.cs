/*
 * Holds one employee's pay figures within one payroll run: earnings parts, gross pay, each
 * deduction, total deductions, net pay, employer cost and a status. The Source fields record a
 * timesheet id and its present days, work hours and overtime hours, and LastCalculatedAtUtc stamps
 * when the figures were last set.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class PayrollEntry : BaseEntity
{
    public Guid PayrollRunId { get; set; }
    public PayrollRun? PayrollRun { get; set; }
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    /// <summary>
    /// Currency is held on each entry as well as on the PayrollRun.
    /// </summary>
    public string Currency { get; set; } = string.Empty;
    public decimal BasicSalary { get; set; }
    public decimal HouseRentAllowance { get; set; }
    public decimal TransportAllowance { get; set; }
    public decimal SpecialAllowance { get; set; }
    public decimal AdditionsAmount { get; set; }
    /// <summary>
    /// This class derives none of the amounts from one another; each is written directly.
    /// </summary>
    public decimal GrossPay { get; set; }
    public decimal IncomeTaxAmount { get; set; }
    public decimal ProvidentFundAmount { get; set; }
    public decimal HealthInsuranceAmount { get; set; }
    public decimal LateDeductionAmount { get; set; }
    public decimal AdjustmentDeductionsAmount { get; set; }
    public decimal TotalDeductions { get; set; }
    public decimal NetPay { get; set; }
    public decimal EmployerCostAmount { get; set; }
    public PayrollEntryStatus Status { get; set; }
    /// <summary>
    /// All Source fields are nullable, so an entry can exist with no timesheet behind it.
    /// </summary>
    public Guid? SourceTimesheetId { get; set; }
    public int? SourceTimesheetPresentDays { get; set; }
    public decimal? SourceTimesheetTotalWorkHours { get; set; }
    public decimal? SourceTimesheetOvertimeHours { get; set; }
    public DateTime? LastCalculatedAtUtc { get; set; }
}
