/*
 * Joins one event to one employee; an event holds many of these rows.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class EventParticipant : BaseEntity
{
    public Guid EventId { get; set; }
    public Guid EmployeeId { get; set; }
    public Employee? Employee { get; set; }
}
