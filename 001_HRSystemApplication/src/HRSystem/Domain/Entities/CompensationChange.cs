/*
 * One salary change for an employee from an effective date. The old and new amounts are both
 * optional, it has a currency, reason and notes, and it can link to a contract.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class CompensationChange : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public Guid? ContractId { get; set; }
    public DateOnly EffectiveDate { get; set; }
    public decimal? OldSalary { get; set; }
    public decimal? NewSalary { get; set; }
    public string SalaryCurrency { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
}
