/*
 * A training course with an optional provider and an optional duration in hours, carrying separate
 * active and soft-delete flags.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class TrainingCourse : BaseEntity
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Provider { get; set; }
    public int? DurationHours { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsDeleted { get; set; }
}
