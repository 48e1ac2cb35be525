/*
 * Holds global channel switches, SMS settings, quiet hours and a reminder frequency, and owns the
 * per-event trigger rows.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class NotificationSettings : BaseEntity
{
    public bool EmailEnabled { get; set; }
    public bool InAppEnabled { get; set; }
    public bool SmsEnabled { get; set; }
    public string? SmsApiKey { get; set; }
    public string? SmsRegion { get; set; }
    /// <summary>
    /// Quiet-hours bounds are kept as strings, so any time parsing happens outside this class.
    /// </summary>
    public string? QuietHoursFrom { get; set; }
    public string? QuietHoursTo { get; set; }
    public string ReminderFrequency { get; set; } = string.Empty;
    public List<NotificationEventTrigger> EventTriggers { get; set; } = new List<NotificationEventTrigger>();
}
