/*
 * Flat record describing one permission by id, module, action, description and key.
 */
namespace HRSystem.Application.DTOs;

public record PermissionItemDto(
    Guid Id,
    string Module,
    string Action,
    string Description,
    string PermissionKey);
