/*
 * User authentication contract: login by email, phone number or employee code, token refresh,
 * logout, and checks on the current user, session and token.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface IAuthService
{
    /// <summary>
    /// IP address and user agent are optional and default to null on every login method and on
    /// refresh.
    /// </summary>
    Task<Result<AuthResponseDto>> LoginAsync(string email, string password, string? ipAddress = null, string? userAgent = null);
    Task<Result<AuthResponseDto>> LoginWithPhoneAsync(string phoneNumber, string password, string? ipAddress = null, string? userAgent = null);
    Task<Result<AuthResponseDto>> LoginWithEmployeeCodeAsync(string employeeCode, string password, string? ipAddress = null, string? userAgent = null);
    Task<Result<AuthResponseDto>> RefreshTokenAsync(string refreshToken, string? ipAddress = null, string? userAgent = null);
    /// <summary>
    /// Logout needs both the user id and the refresh token.
    /// </summary>
    Task<Result<bool>> LogoutAsync(Guid userId, string refreshToken);
    Task<Result<UserDto>> GetCurrentUserAsync(Guid userId);
    Task<Result<CurrentSessionDto>> GetCurrentSessionAsync(Guid userId);
    Task<Result<bool>> ValidateTokenAsync(string token);
}
