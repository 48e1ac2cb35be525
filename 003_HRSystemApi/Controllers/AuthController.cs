/*
 * Forwards sign-in, token and password-reset requests to IAuthService and IPasswordResetService
 * and passes their results to FromResult. The class requires authentication, and each entry point
 * a signed-out client must reach is opened with AllowAnonymous. Logout, me and session stay
 * protected because they act on CurrentUserId. The three login variants differ only in the
 * identifier sent with the password, and each login and refresh also passes the client IP and user
 * agent from the base controller. The reset flow is split across four endpoints, each passing its
 * DTO through unchanged.
 */
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Sign-in of a tenant's users (the tenant comes from the X-Tenant-Domain header), tokens,
/// session, and the password-reset flow.
/// </summary>
[Route("api/auth")]
[Authorize]
public class AuthController : ApiControllerBase
{
    private readonly IAuthService _auth;
    private readonly IPasswordResetService _passwordReset;

    public AuthController(IAuthService auth, IPasswordResetService passwordReset)
    {
        _auth = auth;
        _passwordReset = passwordReset;
    }

    [AllowAnonymous]
    [HttpPost("login")]
    public async Task<ActionResult<AuthResponseDto>> Login(LoginDto dto) =>
        FromResult(await _auth.LoginAsync(dto.Email, dto.Password, ClientIp, UserAgent));

    [AllowAnonymous]
    [HttpPost("login/phone")]
    public async Task<ActionResult<AuthResponseDto>> LoginWithPhone(LoginWithPhoneDto dto) =>
        FromResult(await _auth.LoginWithPhoneAsync(dto.PhoneNumber, dto.Password, ClientIp, UserAgent));

    [AllowAnonymous]
    [HttpPost("login/employee-code")]
    public async Task<ActionResult<AuthResponseDto>> LoginWithEmployeeCode(LoginWithEmployeeCodeDto dto) =>
        FromResult(await _auth.LoginWithEmployeeCodeAsync(dto.EmployeeCode, dto.Password, ClientIp, UserAgent));

    [AllowAnonymous]
    [HttpPost("refresh")]
    public async Task<ActionResult<AuthResponseDto>> Refresh(RefreshTokenDto dto) =>
        FromResult(await _auth.RefreshTokenAsync(dto.RefreshToken, ClientIp, UserAgent));

    /// <summary>
    /// Needs an authenticated caller. The refresh token from the body is passed with the user id,
    /// so the service receives both.
    /// </summary>
    [HttpPost("logout")]
    public async Task<ActionResult<bool>> Logout(RefreshTokenDto dto) =>
        FromResult(await _auth.LogoutAsync(CurrentUserId, dto.RefreshToken));

    [HttpGet("me")]
    public async Task<ActionResult<UserDto>> Me() => FromResult(await _auth.GetCurrentUserAsync(CurrentUserId));

    [HttpGet("session")]
    public async Task<ActionResult<CurrentSessionDto>> Session() => FromResult(await _auth.GetCurrentSessionAsync(CurrentUserId));

    /// <summary>
    /// Anonymous, so a client can check a token without presenting it in the Authorization header;
    /// the token travels in the body instead.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("validate-token")]
    public async Task<ActionResult<bool>> ValidateToken(ValidateTokenDto dto) =>
        FromResult(await _auth.ValidateTokenAsync(dto.Token));

    [AllowAnonymous]
    [HttpPost("forgot-password")]
    public async Task<ActionResult<ForgotPasswordResponseDto>> ForgotPassword(ForgotPasswordRequestDto dto) =>
        FromResult(await _passwordReset.RequestCodeAsync(dto));

    [AllowAnonymous]
    [HttpPost("forgot-password/resend")]
    public async Task<ActionResult<ForgotPasswordResponseDto>> ResendCode(ResendResetCodeDto dto) =>
        FromResult(await _passwordReset.ResendCodeAsync(dto));

    [AllowAnonymous]
    [HttpPost("forgot-password/verify")]
    public async Task<ActionResult<VerifyResetCodeResponseDto>> VerifyCode(VerifyResetCodeDto dto) =>
        FromResult(await _passwordReset.VerifyCodeAsync(dto));

    [AllowAnonymous]
    [HttpPost("reset-password")]
    public async Task<ActionResult<ResetPasswordResponseDto>> ResetPassword(ResetPasswordDto dto) =>
        FromResult(await _passwordReset.ResetPasswordAsync(dto));
}
