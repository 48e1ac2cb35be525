/*
 * Describes a calendar event with a start and end time, an optional department scope, free-text
 * recurrence and two notification switches, and owns the list of EventParticipant rows that name
 * its attendees.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class Event : BaseEntity
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public EventType Type { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public bool IsAllDay { get; set; }
    public string? Location { get; set; }
    public string? Color { get; set; }
    /// <summary>
    /// A null DepartmentId leaves the event without a department scope.
    /// </summary>
    public Guid? DepartmentId { get; set; }
    public Department? Department { get; set; }
    public bool IsRecurring { get; set; }
    /// <summary>
    /// The pattern is free text stored as is; this class does not interpret it.
    /// </summary>
    public string? RecurrencePattern { get; set; }
    public bool EmailNotification { get; set; }
    public bool PushNotification { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public bool IsActive { get; set; } = true;
    public ICollection<EventParticipant> Participants { get; set; } = new List<EventParticipant>();
}
