namespace HRSystem.Application.DTOs;

/// <summary>
/// The full set of permissions a role gets; it replaces the role's current set.
/// </summary>
public record AssignPermissionsDto(List<Guid> PermissionIds);
