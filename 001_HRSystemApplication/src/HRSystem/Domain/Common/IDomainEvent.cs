namespace HRSystem.Domain.Common;

/// <summary>
/// Marker for events that the dispatcher writes to the outbox.
/// </summary>
public interface IDomainEvent
{
    DateTime OccurredAt { get; }
}
