/*
 * Turns domain events into outbox messages. Each event is serialized to JSON and stored with its
 * runtime type's full name, and messages are added through the outbox repository one awaited add
 * at a time, in input order; an empty sequence adds nothing.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Common;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Common;

public class DomainEventDispatcher
{
    private readonly IRepository<OutboxMessage> _outboxRepository;

    public DomainEventDispatcher(IRepository<OutboxMessage> outboxRepository)
    {
        _outboxRepository = outboxRepository;
    }

    public async Task DispatchAsync(IEnumerable<IDomainEvent> events)
    {
        foreach (var domainEvent in events)
        {
            // Serializing with the runtime type instead of IDomainEvent keeps the concrete event's
            // own properties in the payload.
            var message = new OutboxMessage
            {
                EventType = domainEvent.GetType().FullName ?? "Unknown",
                Payload = System.Text.Json.JsonSerializer.Serialize(domainEvent, domainEvent.GetType()),
                CreatedAt = DateTime.UtcNow
            };

            await _outboxRepository.AddAsync(message);
        }
    }
}
