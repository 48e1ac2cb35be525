/*
 * Pairs a UserDto with a TenantInfoDto to describe the current session.
 */
namespace HRSystem.Application.DTOs;

public record CurrentSessionDto(UserDto User, TenantInfoDto Tenant);
