/*
 * Role creation input: a name, a description and an optional TemplateRoleId that defaults to null.
 */
namespace HRSystem.Application.DTOs;

public record CreateRoleDto(string Name, string Description, Guid? TemplateRoleId = null);
