using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Steps run in order: request, verify, reset. Resend shares the request's response DTO. The reset
/// step re-checks the email and code pair, so the session token from verification is not the only
/// proof.
/// </summary>
public interface IPasswordResetService
{
    /// <summary>
    /// Step 1 — issues a reset code and returns a generic success result. The
    /// service deliberately does NOT reveal whether the email exists in the
    /// system, but still enforces cooldown / lockout / rate-limit so attackers
    /// cannot use the endpoint to flood codes.
    /// </summary>
    Task<Result<ForgotPasswordResponseDto>> RequestCodeAsync(ForgotPasswordRequestDto dto);

    /// <summary>
    /// Resends a fresh code, subject to cooldown and lockout.
    /// </summary>
    Task<Result<ForgotPasswordResponseDto>> ResendCodeAsync(ResendResetCodeDto dto);

    /// <summary>
    /// Step 2 — validates the code; on success the caller receives a
    /// short-lived <c>resetSessionToken</c> to use in the next step.
    /// </summary>
    Task<Result<VerifyResetCodeResponseDto>> VerifyCodeAsync(VerifyResetCodeDto dto);

    /// <summary>
    /// Step 3 — final reset. Re-validates the email + code pair, enforces the
    /// password policy, updates the password and clears the
    /// reset state.
    /// </summary>
    Task<Result<ResetPasswordResponseDto>> ResetPasswordAsync(ResetPasswordDto dto);
}
