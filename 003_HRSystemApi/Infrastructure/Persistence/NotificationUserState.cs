using HRSystem.Domain.Common;

namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// One user's hidden, deleted and read markers on one notification (a notification may be sent to
/// everyone, so the markers can't live on the notification itself; its own read flag serves only
/// a notification sent to one user).
/// </summary>
public class NotificationUserState : BaseEntity
{
    public Guid NotificationId { get; set; }
    public Guid UserId { get; set; }
    public bool IsHidden { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime? ReadAt { get; set; }
}
