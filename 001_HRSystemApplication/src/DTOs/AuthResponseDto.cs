namespace HRSystem.Application.DTOs;

/// <summary>
/// Tokens and the signed-in user; Tenant is null when the tenant record can't be read.
/// </summary>
public record AuthResponseDto(
    string AccessToken,
    string RefreshToken,
    DateTime ExpiresAt,
    UserDto User,
    TenantInfoDto? Tenant
);
