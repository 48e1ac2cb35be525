/*
 * Ties an asset to an employee from an assigned date to an optional return date, with a deletion
 * flag.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class AssetAssignment : BaseEntity
{
    public Guid AssetId { get; set; }
    public Guid EmployeeId { get; set; }
    public DateOnly AssignedDate { get; set; }
    public DateOnly? ReturnedDate { get; set; }
    public bool IsDeleted { get; set; }
}
