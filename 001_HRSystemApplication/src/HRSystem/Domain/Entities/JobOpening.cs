using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

/// <summary>
/// A vacancy that recruitment applications are made to.
/// </summary>
public class JobOpening : BaseEntity
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Location { get; set; }
    public EmploymentType EmploymentType { get; set; }
    public int Vacancies { get; set; } = 1;
    public JobOpeningStatus Status { get; set; } = JobOpeningStatus.Open;
    public Guid? DepartmentId { get; set; }
    public Department? Department { get; set; }
    /// <summary>Free-text department, used when no department record is chosen.</summary>
    public string? DepartmentName { get; set; }
    public Guid? PositionId { get; set; }
    public Position? Position { get; set; }
    public DateTime PostedDate { get; set; } = DateTime.UtcNow;
}
