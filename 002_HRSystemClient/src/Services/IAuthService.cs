/*
 * Authentication calls: login by email, phone number or employee code, logout, current user and
 * session lookup, token refresh, and a code-based password reset of requesting or resending a
 * code, verifying it, and resetting.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public interface IAuthService
{
    Task<AuthResponseDto?> LoginAsync(string email, string password);
    Task<AuthResponseDto?> LoginWithPhoneAsync(string phoneNumber, string password);
    Task<AuthResponseDto?> LoginWithEmployeeCodeAsync(string employeeCode, string password);
    Task<bool> LogoutAsync();
    Task<UserDto?> GetCurrentUserAsync();
    Task<CurrentSessionDto?> GetCurrentSessionAsync();
    Task<bool> RefreshTokenAsync();
    /// <summary>
    /// Request and resend take only the email; verification adds the code, and the reset itself
    /// takes a full ResetPasswordDto.
    /// </summary>
    Task<ForgotPasswordResponseDto?> RequestPasswordResetCodeAsync(string email);
    Task<ForgotPasswordResponseDto?> ResendPasswordResetCodeAsync(string email);
    Task<VerifyResetCodeResponseDto?> VerifyPasswordResetCodeAsync(string email, string code);
    Task<ResetPasswordResponseDto?> ResetPasswordAsync(ResetPasswordDto dto);
}
