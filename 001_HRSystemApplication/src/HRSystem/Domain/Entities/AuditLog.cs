/*
 * One user's action on an entity, with an optional entity id, details, IP address and user agent.
 * The timestamp defaults to the UTC time the object is built.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class AuditLog : BaseEntity
{
    public Guid UserId { get; set; }
    public User? User { get; set; }
    public string Action { get; set; } = string.Empty;
    public string Entity { get; set; } = string.Empty;
    public Guid? EntityId { get; set; }
    public string? Details { get; set; }
    public string? IpAddress { get; set; }
    public string? UserAgent { get; set; }
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}
