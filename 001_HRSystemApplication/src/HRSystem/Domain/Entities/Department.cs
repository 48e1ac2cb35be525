/*
 * A department with a code, colour, sort position, optional manager and optional parent, which
 * nests departments into a tree. GetFullPath climbs through the loaded ParentDepartment objects.
 * If a parent is not loaded, the path stops there, and only this department's Name is returned.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class Department : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Color { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
    public Guid? ManagerId { get; set; }
    public Employee? Manager { get; set; }
    public Guid? ParentDepartmentId { get; set; }
    public Department? ParentDepartment { get; set; }
    /// <summary>
    /// Both collections start empty, so a new department can take children and employees without a
    /// null check.
    /// </summary>
    public ICollection<Department> ChildDepartments { get; set; } = new List<Department>();
    public ICollection<Employee> Employees { get; set; } = new List<Employee>();

    /// <summary>The names from the top department down to this one, for example "Operations / IT".</summary>
    public string GetFullPath() =>
        ParentDepartment is null ? Name : $"{ParentDepartment.GetFullPath()} / {Name}";
}
