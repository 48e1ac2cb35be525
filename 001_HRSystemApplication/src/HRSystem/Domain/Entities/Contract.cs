/*
 * An employment contract with a type, a status, a start date and an optional end date, a salary
 * and currency, and an optional linked document.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class Contract : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
    public EmploymentType EmploymentType { get; set; }
    public ContractStatus Status { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly? EndDate { get; set; }
    public decimal Salary { get; set; }
    public string SalaryCurrency { get; set; } = string.Empty;
    /// <summary>
    /// All benefits are held in one text value, not as separate fields.
    /// </summary>
    public string? BenefitsJson { get; set; }
    public Guid? DocumentId { get; set; }
    public Document? Document { get; set; }
    /// <summary>
    /// Points to an earlier contract. Together with IsCurrent, this lets several contracts exist
    /// for one employee.
    /// </summary>
    public Guid? PreviousContractId { get; set; }
    public bool IsCurrent { get; set; }
    public string? Notes { get; set; }
}
