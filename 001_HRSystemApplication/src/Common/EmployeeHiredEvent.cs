/*
 * Domain event for a hire; OccurredAt is stamped in UTC when the record is built.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Application.Common;

public record EmployeeHiredEvent(Guid EmployeeId, string FullName, DateTime HireDate) : IDomainEvent
{
    public DateTime OccurredAt { get; } = DateTime.UtcNow;
}
