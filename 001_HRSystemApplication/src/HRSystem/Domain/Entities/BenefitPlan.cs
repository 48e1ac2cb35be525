/*
 * A benefit plan with an optional provider and optional employee and employer contributions. A new
 * plan is active, and deletion is a flag.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class BenefitPlan : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Provider { get; set; }
    public decimal? EmployeeContribution { get; set; }
    public decimal? EmployerContribution { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsDeleted { get; set; }
}
