using HRSystem.Domain.Interfaces;

namespace HRSystem.Domain.Common;

/// <summary>
/// Key and timestamps every entity shares. The key is made on creation, so a new entity has its
/// Id before it is saved.
/// </summary>
public abstract class BaseEntity : IEntity
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; set; }
}
