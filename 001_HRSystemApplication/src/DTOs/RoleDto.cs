/*
 * Immutable role record, though its Permissions list itself stays mutable.
 */
using System;
using System.Collections.Generic;

namespace HRSystem.Application.DTOs;

public record RoleDto(
    Guid Id,
    string Name,
    string? Description,
    bool IsSystemRole,
    List<string> Permissions
);
