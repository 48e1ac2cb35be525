using HRSystem.Domain.Common;

namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// One user's hidden and deleted markers on one notification (a notification may be sent to
/// everyone, so the markers can't live on the notification itself).
/// </summary>
public class NotificationUserState : BaseEntity
{
    public Guid NotificationId { get; set; }
    public Guid UserId { get; set; }
    public bool IsHidden { get; set; }
    public bool IsDeleted { get; set; }
}
