/*
 * Groups permission items under a single module name string.
 */
namespace HRSystem.Application.DTOs;

/// <summary>
/// Record equality compares the Permissions list by reference, not by its items.
/// </summary>
public record PermissionGroupDto(string Module, List<PermissionItemDto> Permissions);
