namespace HRSystem.Application.DTOs;

/// <summary>
/// One audit-log row with the acting user's display name and initials.
/// </summary>
public record AuditLogDto(
    Guid Id,
    DateTime Timestamp,
    string Action,
    string Entity,
    Guid? EntityId,
    string? Details,
    string? IpAddress,
    string? UserAgent,
    Guid UserId,
    string UserName,
    string? UserInitials
);

public record AuditLogUserDto(Guid Id, string Name);
