/*
 * Enrolls an employee in a course by ids, with an enrolled date, an optional completion date, a
 * free-text status and a soft-delete flag.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class TrainingEnrollment : BaseEntity
{
    public Guid CourseId { get; set; }
    public Guid EmployeeId { get; set; }
    public DateOnly EnrolledDate { get; set; }
    public DateOnly? CompletionDate { get; set; }
    public string Status { get; set; } = string.Empty;
    public bool IsDeleted { get; set; }
}
