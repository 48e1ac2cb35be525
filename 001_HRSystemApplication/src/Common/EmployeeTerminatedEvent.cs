/*
 * Domain event for a termination; OccurredAt is stamped in UTC when the record is built.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Application.Common;

public record EmployeeTerminatedEvent(Guid EmployeeId, string FullName, DateTime TerminationDate) : IDomainEvent
{
    public DateTime OccurredAt { get; } = DateTime.UtcNow;
}
