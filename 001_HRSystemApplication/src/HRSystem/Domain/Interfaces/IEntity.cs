namespace HRSystem.Domain.Interfaces;

/// <summary>
/// An entity with a Guid key; the constraint of the repositories.
/// </summary>
public interface IEntity
{
    Guid Id { get; }
}
