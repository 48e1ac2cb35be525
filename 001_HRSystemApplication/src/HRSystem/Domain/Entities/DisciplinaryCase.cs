/*
 * A disciplinary case for an employee, dated by its incident. Severity and status are free text,
 * the resolution text, time and user are optional, and deletion is a flag.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class DisciplinaryCase : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string Severity { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateOnly IncidentDate { get; set; }
    public string? Resolution { get; set; }
    public DateTime? ResolvedAt { get; set; }
    public Guid? ResolvedByUserId { get; set; }
    public bool IsDeleted { get; set; }
}
