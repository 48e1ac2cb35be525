/*
 * Runs a password reset in three steps: issue an emailed six-digit code, optionally check it, then
 * set a new password once the code matches. Request and resend both go through IssueCodeAsync, and
 * verify and reset both go through FindMatchingActiveCodeAsync, so the user checks and the attempt
 * counting are the same in both. Only a hash of each code is stored, made by the same hasher as
 * passwords. Repository changes are written when the unit of work saves, and every step that
 * changes state saves before it returns.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;

using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Six-digit email verification + password reset flow.
/// </summary>
public class PasswordResetService : IPasswordResetService
{
    private readonly IUserRepository _userRepository;
    private readonly IPasswordResetCodeRepository _resetCodeRepository;
    private readonly IPasswordHistoryRepository _passwordHistoryRepository;
    private readonly IRefreshTokenRepository _refreshTokenRepository;
    private readonly IPasswordHasher _passwordHasher;
    private readonly IPasswordPolicyService _passwordPolicyService;
    private readonly IEmailService _emailService;
    private readonly ILogger<PasswordResetService> _logger;
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// IssueCodeAsync pads codes to this many digits, and IsSixDigitCode requires exactly this many
    /// characters.
    /// </summary>
    private const int CodeLength = 6;
    private static readonly string GenericSentMessage =
        "If an account exists for this email, a verification code was sent.";

    /// <summary>
    /// Sets ExpiresAt on new codes. GenericResponse also reports it to the client in seconds, so 10
    /// minutes is sent as 600.
    /// </summary>
    private const int CodeExpiryMinutes = 10;
    /// <summary>
    /// Minimum gap between sends for one user, measured from the latest code's LastSentAt.
    /// </summary>
    private const int ResendCooldownSeconds = 45;
    /// <summary>
    /// The fifth wrong code entered against one pending code expires it.
    /// </summary>
    private const int MaxVerifyAttempts = 5;
    /// <summary>
    /// Cap on codes counted in the trailing SendWindowMinutes window. Once reached, the request
    /// fails instead of getting the generic reply.
    /// </summary>
    private const int MaxSendsPerWindow = 3;
    private const int SendWindowMinutes = 15;
    /// <summary>
    /// How many past hashes from history are checked, in addition to the current hash.
    /// </summary>
    private const int PasswordHistoryCount = 5;

    public PasswordResetService(
        IUserRepository userRepository,
        IPasswordResetCodeRepository resetCodeRepository,
        IPasswordHistoryRepository passwordHistoryRepository,
        IRefreshTokenRepository refreshTokenRepository,
        IPasswordHasher passwordHasher,
        IPasswordPolicyService passwordPolicyService,
        IEmailService emailService,
        ILogger<PasswordResetService> logger,
        IUnitOfWork unitOfWork)
    {
        _userRepository = userRepository;
        _resetCodeRepository = resetCodeRepository;
        _passwordHistoryRepository = passwordHistoryRepository;
        _refreshTokenRepository = refreshTokenRepository;
        _passwordHasher = passwordHasher;
        _passwordPolicyService = passwordPolicyService;
        _emailService = emailService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// A new request and a resend follow the same rules. Only the log wording differs.
    /// </summary>
    public Task<Result<ForgotPasswordResponseDto>> RequestCodeAsync(ForgotPasswordRequestDto dto)
    {
        return IssueCodeAsync(dto.Email, isResend: false);
    }

    public Task<Result<ForgotPasswordResponseDto>> ResendCodeAsync(ResendResetCodeDto dto)
    {
        return IssueCodeAsync(dto.Email, isResend: true);
    }

    /// <summary>
    /// Lets a client check a code before asking for the new password. A wrong code still counts as
    /// an attempt, because the shared lookup records it.
    /// </summary>
    public async Task<Result<VerifyResetCodeResponseDto>> VerifyCodeAsync(VerifyResetCodeDto dto)
    {
        var email = NormalizeEmail(dto.Email);
        var code = NormalizeCode(dto.Code);

        // A bad format gets the same message as a wrong code and never reaches the repositories,
        // so it uses up no attempt.
        if (string.IsNullOrWhiteSpace(email) || !IsSixDigitCode(code))
        {
            return Result<VerifyResetCodeResponseDto>.Failure("Invalid or expired verification code");
        }

        try
        {
            var match = await FindMatchingActiveCodeAsync(email, code);
            if (match == null)
                return Result<VerifyResetCodeResponseDto>.Failure("Invalid or expired verification code");

            // Tells the client how many seconds are left to finish the reset with this code.
            var remaining = RemainingSeconds(match.Value.Code.ExpiresAt);
            _logger.LogInformation("Password reset code verified for user {UserId}", match.Value.User.Id);
            // Saves any pending changes. The successful lookup itself changes nothing, and wrong
            // attempts were already saved inside the lookup.
            await _unitOfWork.SaveChangesAsync();

            return Result<VerifyResetCodeResponseDto>.Success(
                new VerifyResetCodeResponseDto(true, email, remaining));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error verifying password reset code");
            throw;
        }
    }

    public async Task<Result<ResetPasswordResponseDto>> ResetPasswordAsync(ResetPasswordDto dto)
    {
        var email = NormalizeEmail(dto.Email);
        var code = NormalizeCode(dto.Code);

        // Format and password checks come before the lookup, so a bad password cannot use up a
        // code attempt.
        if (string.IsNullOrWhiteSpace(email) || !IsSixDigitCode(code))
            return Result<ResetPasswordResponseDto>.Failure("Invalid or expired verification code");

        if (string.IsNullOrWhiteSpace(dto.NewPassword))
            return Result<ResetPasswordResponseDto>.Failure("New password is required");

        if (dto.NewPassword != dto.ConfirmNewPassword)
            return Result<ResetPasswordResponseDto>.Failure("New password and confirmation do not match");

        // Policy errors are passed back word for word from the policy service.
        var passwordError = _passwordPolicyService.ValidatePassword(dto.NewPassword);
        if (!passwordError.IsSuccess)
            return Result<ResetPasswordResponseDto>.Failure(passwordError.Error);

        try
        {
            var match = await FindMatchingActiveCodeAsync(email, code);
            if (match == null)
                return Result<ResetPasswordResponseDto>.Failure("Invalid or expired verification code");

            var user = match.Value.User;

            // The reuse check runs after the code matches but before anything is written. A
            // rejected password leaves the code unused for another try.
            if (await IsReusedPasswordAsync(user.Id, user.PasswordHash, dto.NewPassword))
                return Result<ResetPasswordResponseDto>.Failure("Your new password must be different from previous passwords");

            // Must run before the hash is replaced, so that the password being retired is what
            // goes into history.
            await _passwordHistoryRepository.AddAsync(new PasswordHistory
            {
                UserId = user.Id,
                PasswordHash = user.PasswordHash
            });

            // A successful reset also clears login lockout, so the user can sign in at once.
            user.PasswordHash = _passwordHasher.HashPassword(dto.NewPassword);
            user.FailedLoginAttempts = 0;
            user.LockoutEnd = null;
            await _userRepository.UpdateAsync(user);

            // The matched code is marked used, and any other unused codes for the user are
            // invalidated. A code cannot be used twice.
            match.Value.Code.IsUsed = true;
            await _resetCodeRepository.UpdateAsync(match.Value.Code);
            await _resetCodeRepository.InvalidateUnusedForUserAsync(user.Id);

            // Revokes every refresh token, so sessions opened with the old password have to sign
            // in again.
            await _refreshTokenRepository.RevokeAllUserTokensAsync(user.Id, "PasswordReset");

            _logger.LogInformation("Password reset completed for user {UserId}", user.Id);
            // All the updates above are saved together in one call at the end.
            await _unitOfWork.SaveChangesAsync();

            return Result<ResetPasswordResponseDto>.Success(
                new ResetPasswordResponseDto("Password updated successfully"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error resetting password");
            throw;
        }
    }

    /// <summary>
    /// For a blank email, an unknown email or an inactive user it returns the same success reply
    /// and sends nothing. Only the rate limit and a failed email send return failures.
    /// </summary>
    private async Task<Result<ForgotPasswordResponseDto>> IssueCodeAsync(string? email, bool isResend)
    {
        var normalizedEmail = NormalizeEmail(email);
        // Built once and returned on every non-failing path, so these replies all look the same.
        var generic = GenericResponse();

        if (string.IsNullOrWhiteSpace(normalizedEmail))
            return Result<ForgotPasswordResponseDto>.Success(generic);

        try
        {
            var user = await _userRepository.GetByEmailAsync(normalizedEmail);
            if (user == null || !user.IsActive)
            {
                _logger.LogInformation("Password reset requested for unknown or inactive email");
                return Result<ForgotPasswordResponseDto>.Success(generic);
            }

            // The cooldown is based only on the user's most recent code. A code without LastSentAt
            // skips the cooldown.
            var latest = await _resetCodeRepository.GetLatestByUserIdAsync(user.Id);
            if (latest?.LastSentAt != null)
            {
                // The cast truncates, so sent 10.7 seconds ago gives 10, and the wait is 45 - 10 =
                // 35 seconds. Within it the same success reply is given and no code is sent.
                var secondsSinceSend = (int)(DateTime.UtcNow - latest.LastSentAt.Value).TotalSeconds;
                var wait = ResendCooldownSeconds - secondsSinceSend;
                if (wait > 0)
                    return Result<ForgotPasswordResponseDto>.Success(generic);
            }

            // Applied after the cooldown, so a request still inside the 45 seconds gets the
            // generic success before the limit is checked.
            var recentCount = await _resetCodeRepository.CountRecentByUserIdAsync(
                user.Id, TimeSpan.FromMinutes(SendWindowMinutes));
            if (recentCount >= MaxSendsPerWindow)
                return Result<ForgotPasswordResponseDto>.Failure(
                    "Too many reset requests. Please try again later.");

            // Clears earlier unused codes before adding the new one, so only the latest code sent
            // can match.
            await _resetCodeRepository.InvalidateUnusedForUserAsync(user.Id);

            // Uniform over 0 to 999999 and zero-padded, so 42 becomes "000042". Leading zeros are
            // kept.
            var plainCode = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString($"D{CodeLength}");
            var now = DateTime.UtcNow;

            var resetCode = new PasswordResetCode
            {
                UserId = user.Id,
                Email = user.Email,
                CodeHash = _passwordHasher.HashPassword(plainCode),
                ExpiresAt = now.AddMinutes(CodeExpiryMinutes),
                LastSentAt = now,
                AttemptCount = 0,
                IsUsed = false
            };

            // Saved before the email goes out. If the send fails, the stored code still exists.
            await _resetCodeRepository.AddAsync(resetCode);
            await _unitOfWork.SaveChangesAsync();

            // Falls back to the email address as the display name when the user has no linked
            // employee.
            var emailSent = await _emailService.SendPasswordResetCodeAsync(
                user.Email,
                plainCode,
                user.Employee?.FullName ?? user.Email,
                CodeExpiryMinutes);

            if (!emailSent)
            {
                _logger.LogWarning("Failed to send password reset code for user {UserId}", user.Id);
                return Result<ForgotPasswordResponseDto>.Failure(
                    "Unable to send verification code. Please try again later.");
            }

            _logger.LogInformation("Password reset code {Action} for user {UserId}",
                isResend ? "resent" : "sent", user.Id);

            return Result<ForgotPasswordResponseDto>.Success(generic);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error issuing password reset code");
            throw;
        }
    }

    /// <summary>
    /// Returns the user and pending code only when the code hash matches. On a mismatch it records
    /// the failed attempt before returning null, so callers cannot tell "no code" from "wrong
    /// code".
    /// </summary>
    private async Task<(Domain.Entities.User User, PasswordResetCode Code)?> FindMatchingActiveCodeAsync(
        string email, string code)
    {
        var user = await _userRepository.GetByEmailAsync(email);
        if (user == null || !user.IsActive)
            return null;

        var pending = await _resetCodeRepository.GetActiveByUserIdAsync(user.Id);
        if (pending == null)
            return null;

        // A wrong code increments AttemptCount. At the fifth miss, ExpiresAt is moved one second
        // into the past, which ends the code. For example, four misses leave it active and the
        // fifth expires it.
        if (!_passwordHasher.VerifyPassword(code, pending.CodeHash))
        {
            pending.AttemptCount++;
            if (pending.AttemptCount >= MaxVerifyAttempts)
                pending.ExpiresAt = DateTime.UtcNow.AddSeconds(-1);
            // Saved here because callers return a failure on null and save nothing themselves, so
            // the attempt count would otherwise be lost.
            await _resetCodeRepository.UpdateAsync(pending);
            await _unitOfWork.SaveChangesAsync();

            _logger.LogWarning("Invalid password reset code for user {UserId} (attempt {Attempt})",
                user.Id, pending.AttemptCount);
            return null;
        }

        return (user, pending);
    }

    /// <summary>
    /// Returns true if the new password matches the current hash or any of the last
    /// PasswordHistoryCount history hashes.
    /// </summary>
    private async Task<bool> IsReusedPasswordAsync(Guid userId, string currentHash, string newPassword)
    {
        if (_passwordHasher.VerifyPassword(newPassword, currentHash))
            return true;

        // Checks each stored hash one at a time with the hasher, since a plain text password can
        // only be compared through VerifyPassword.
        var history = await _passwordHistoryRepository.GetRecentByUserIdAsync(userId, PasswordHistoryCount);
        return history.Any(h => _passwordHasher.VerifyPassword(newPassword, h.PasswordHash));
    }

    private static ForgotPasswordResponseDto GenericResponse() =>
        new(GenericSentMessage, ResendCooldownSeconds, CodeExpiryMinutes * 60);

    /// <summary>
    /// Only trims. Letter case is left as given when looking up the user.
    /// </summary>
    private static string NormalizeEmail(string? email) => email?.Trim() ?? string.Empty;

    /// <summary>
    /// Strips surrounding whitespace, spaces and dashes, so " 123-456 " becomes "123456".
    /// </summary>
    private static string NormalizeCode(string? code) =>
        (code ?? string.Empty).Trim().Replace(" ", "").Replace("-", "");

    /// <summary>
    /// char.IsDigit accepts any Unicode decimal digit, not only the ASCII digits 0 to 9.
    /// </summary>
    private static bool IsSixDigitCode(string code) =>
        code.Length == CodeLength && code.All(char.IsDigit);

    /// <summary>
    /// The cast truncates and the result is clamped at 0. For example, 299.8 seconds left gives
    /// 299, and an expired code gives 0.
    /// </summary>
    private static int RemainingSeconds(DateTime expiresAt) =>
        Math.Max(0, (int)(expiresAt - DateTime.UtcNow).TotalSeconds);
}
