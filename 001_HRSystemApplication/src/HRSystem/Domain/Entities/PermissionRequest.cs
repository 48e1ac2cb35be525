/*
 * One employee's request for a span of hours on a single date, with a status.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class PermissionRequest : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public DateOnly Date { get; set; }
    public TimeSpan FromTime { get; set; }
    public TimeSpan ToTime { get; set; }
    public string? Reason { get; set; }
    public LeaveRequestStatus Status { get; set; }

    /// <summary>
    /// Example: 09:00 to 11:20 gives 2.333…, which rounds to 2.33. The span is taken as is, so a
    /// ToTime before FromTime yields a negative result.
    /// </summary>
    public decimal DurationHours => Math.Round((decimal)(ToTime - FromTime).TotalHours, 2);
}
