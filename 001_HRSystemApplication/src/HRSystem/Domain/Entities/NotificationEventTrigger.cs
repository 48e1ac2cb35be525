/*
 * One row of per-event channel switches (e-mail, in-app, SMS) belonging to a NotificationSettings
 * record through NotificationSettingsId.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class NotificationEventTrigger : BaseEntity
{
    public Guid NotificationSettingsId { get; set; }
    public string EventName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool Email { get; set; }
    public bool InApp { get; set; }
    public bool Sms { get; set; }
}
