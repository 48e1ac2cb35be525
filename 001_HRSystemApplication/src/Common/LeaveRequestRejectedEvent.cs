/*
 * Domain event for a rejected leave request of Days days; OccurredAt is set in UTC when it is
 * built.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Application.Common;

public record LeaveRequestRejectedEvent(Guid LeaveRequestId, Guid EmployeeId, string EmployeeName, int Days) : IDomainEvent
{
    public DateTime OccurredAt { get; } = DateTime.UtcNow;
}
