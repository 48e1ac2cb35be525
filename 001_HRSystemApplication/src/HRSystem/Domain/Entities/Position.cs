/*
 * A job position with a code, an optional department, an optional salary range in a given
 * currency, qualifications, required experience years, an active flag and the employees who hold
 * it.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class Position : BaseEntity
{
    public string Title { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public Guid? DepartmentId { get; set; }
    public Department? Department { get; set; }
    /// <summary>
    /// Both bounds are optional, and nothing here checks MinSalary against MaxSalary.
    /// </summary>
    public decimal? MinSalary { get; set; }
    public decimal? MaxSalary { get; set; }
    public string? Currency { get; set; }
    public string? Qualifications { get; set; }
    public int? RequiredExperienceYears { get; set; }
    public bool IsActive { get; set; } = true;
    public ICollection<Employee> Employees { get; set; } = new List<Employee>();
}
