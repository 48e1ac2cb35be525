/*
 * Drives a four-step password reset dialog: email entry, six-digit code entry, new password entry,
 * then success. Each step's async command calls IAuthService and moves Step forward only when the
 * call returns without throwing and, for verify and reset, with a usable result; failures land in
 * ErrorMessage. Email, Code, the password fields and IsBusy feed the commands' CanExecute checks,
 * and their change hooks re-query all four commands. Whenever a code is issued, a DispatcherTimer
 * counts down a resend cooldown that is mirrored into ResendCooldownSeconds for binding. Open
 * resets state before showing the dialog, and Close stops the timer and resets it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels;

public partial class ForgotPasswordViewModel : ObservableObject
{
    private readonly IAuthService _authService;
    /// <summary>
    /// Ticks once a second on the UI dispatcher, so the tick handler can set bound properties
    /// directly.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _resendTimer;
    /// <summary>
    /// Working countdown that the timer decrements; ResendCooldownSeconds mirrors it, and
    /// StopResendTimer zeroes both together.
    /// </summary>
    private int _resendSecondsRemaining;

    [ObservableProperty]
    private bool _isOpen;

    /// <summary>
    /// Step values are 0 for email, 1 for code, 2 for password and 3 for success; StepTitle and
    /// StepSubtitle treat any value above 2 as success.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmailStep))]
    [NotifyPropertyChangedFor(nameof(IsCodeStep))]
    [NotifyPropertyChangedFor(nameof(IsPasswordStep))]
    [NotifyPropertyChangedFor(nameof(IsSuccessStep))]
    [NotifyPropertyChangedFor(nameof(StepTitle))]
    [NotifyPropertyChangedFor(nameof(StepSubtitle))]
    private int _step;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendCodeCommand))]
    [NotifyCanExecuteChangedFor(nameof(VerifyCodeCommand))]
    [NotifyCanExecuteChangedFor(nameof(ResetPasswordCommand))]
    [NotifyCanExecuteChangedFor(nameof(ResendCodeCommand))]
    private string _email = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(VerifyCodeCommand))]
    [NotifyCanExecuteChangedFor(nameof(ResetPasswordCommand))]
    private string _code = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ResetPasswordCommand))]
    private string _newPassword = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ResetPasswordCommand))]
    private string _confirmPassword = string.Empty;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private string _infoMessage = string.Empty;

    /// <summary>
    /// Bound copy of the countdown; the resend button text and CanResend are derived from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanResend))]
    [NotifyPropertyChangedFor(nameof(ResendButtonText))]
    private int _resendCooldownSeconds;

    public ForgotPasswordViewModel(IAuthService authService)
    {
        _authService = authService;
        _resendTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1),
        };
        _resendTimer.Tick += (_, _) => TickResendCooldown();
    }

    public bool IsEmailStep => Step == 0;
    public bool IsCodeStep => Step == 1;
    public bool IsPasswordStep => Step == 2;
    public bool IsSuccessStep => Step == 3;

    /// <summary>
    /// Resend is blocked while a countdown is running or a request is in flight.
    /// </summary>
    public bool CanResend => ResendCooldownSeconds <= 0 && !IsBusy;

    public string StepTitle => Step switch
    {
        0 => Localized("Forgot_TitleEmail"),
        1 => Localized("Forgot_TitleCode"),
        2 => Localized("Forgot_TitlePassword"),
        _ => Localized("Forgot_TitleSuccess"),
    };

    public string StepSubtitle => Step switch
    {
        0 => Localized("Forgot_SubtitleEmail"),
        1 => Localized("Forgot_SubtitleCode"),
        2 => Localized("Forgot_SubtitlePassword"),
        _ => Localized("Forgot_SubtitleSuccess"),
    };

    public string ResendButtonText
    {
        get
        {
            if (ResendCooldownSeconds <= 0)
            {
                return Localized("Forgot_ResendCode");
            }

            // The template takes the seconds as its first placeholder, so with 45 remaining it
            // shows the resend label with 45 substituted.
            var template = Localized("Forgot_ResendInFmt");
            return string.Format(CultureInfo.CurrentCulture, template, ResendCooldownSeconds);
        }
    }

    public void Open(string? emailHint = null)
    {
        // Resetting first keeps a previous session's step, code, messages and cooldown from
        // carrying over; ResetState leaves Email alone, so it is overwritten just below.
        ResetState();
        // A null hint gives an empty email, which keeps SendCode disabled until the user types
        // one.
        Email = emailHint?.Trim() ?? string.Empty;
        IsOpen = true;
    }

    [RelayCommand]
    private void Close()
    {
        StopResendTimer();
        IsOpen = false;
        ResetState();
    }

    [RelayCommand]
    private void Back()
    {
        ErrorMessage = string.Empty;
        InfoMessage = string.Empty;

        // Going back to email entry discards the code and ends the cooldown; going back from the
        // password step keeps the code and any running countdown, and steps 0 and 3 only clear the
        // messages.
        if (Step == 1)
        {
            StopResendTimer();
            Code = string.Empty;
            Step = 0;
            return;
        }

        if (Step == 2)
        {
            NewPassword = string.Empty;
            ConfirmPassword = string.Empty;
            Step = 1;
        }
    }

    /// <summary>
    /// Send is not gated by the resend cooldown; only the resend command is.
    /// </summary>
    private bool CanSendCode() =>
        !IsBusy && !string.IsNullOrWhiteSpace(Email);

    [RelayCommand(CanExecute = nameof(CanSendCode))]
    private async Task SendCodeAsync()
    {
        ErrorMessage = string.Empty;
        InfoMessage = string.Empty;

        // Format is checked here rather than in CanExecute, so "user@host" without a dot shows an
        // error and sends no request.
        if (!LooksLikeEmail(Email))
        {
            ErrorMessage = Localized("Forgot_ErrInvalidEmail");
            return;
        }

        IsBusy = true;
        try
        {
            // Only the request value is trimmed; the bound Email text is left as typed.
            var result = await _authService.RequestPasswordResetCodeAsync(Email.Trim());
            // The cooldown and info message are set before switching to the code step, so that
            // step first appears with them already in place.
            ApplyCodeIssued(result);
            Step = 1;
        }
        catch (ApiException ex)
        {
            // Non-blank server messages are shown verbatim; blank ones fall back to a localized
            // text.
            ErrorMessage = string.IsNullOrWhiteSpace(ex.Message)
                ? Localized("Forgot_ErrRequestFailed")
                : ex.Message;
        }
        catch (Exception ex)
        {
            // The generic template receives the exception message as its first placeholder.
            ErrorMessage = string.Format(CultureInfo.CurrentCulture, Localized("Forgot_ErrGeneric"), ex.Message);
        }
        finally
        {
            IsBusy = false;
            // Re-queries the commands after every attempt, whether it succeeded or failed.
            NotifyCommandStates();
        }
    }

    private bool CanResendCode() =>
        CanResend && !string.IsNullOrWhiteSpace(Email);

    [RelayCommand(CanExecute = nameof(CanResendCode))]
    private async Task ResendCodeAsync()
    {
        ErrorMessage = string.Empty;
        InfoMessage = string.Empty;

        IsBusy = true;
        try
        {
            var result = await _authService.ResendPasswordResetCodeAsync(Email.Trim());
            ApplyCodeIssued(result);
            // Replaces the message ApplyCodeIssued just set with a fixed resent notice.
            InfoMessage = Localized("Forgot_CodeResent");
        }
        catch (ApiException ex)
        {
            ErrorMessage = string.IsNullOrWhiteSpace(ex.Message)
                ? Localized("Forgot_ErrRequestFailed")
                : ex.Message;
        }
        catch (Exception ex)
        {
            ErrorMessage = string.Format(CultureInfo.CurrentCulture, Localized("Forgot_ErrGeneric"), ex.Message);
        }
        finally
        {
            IsBusy = false;
            NotifyCommandStates();
        }
    }

    /// <summary>
    /// The code is trimmed before checking, so " 123456 " passes, while "12a456" or "12345" keep
    /// Verify disabled.
    /// </summary>
    private bool CanVerifyCode() =>
        !IsBusy &&
        !string.IsNullOrWhiteSpace(Email) &&
        Code.Trim().Length == 6 &&
        Code.Trim().All(char.IsDigit);

    [RelayCommand(CanExecute = nameof(CanVerifyCode))]
    private async Task VerifyCodeAsync()
    {
        ErrorMessage = string.Empty;
        InfoMessage = string.Empty;

        IsBusy = true;
        try
        {
            var verify = await _authService.VerifyPasswordResetCodeAsync(Email.Trim(), Code.Trim());
            // A null result and an unverified result are handled alike; the user stays on the code
            // step.
            if (verify is null || !verify.Verified)
            {
                ErrorMessage = Localized("Forgot_ErrInvalidCode");
                return;
            }

            // Clears the password fields so earlier input doesn't carry into the password step.
            NewPassword = string.Empty;
            ConfirmPassword = string.Empty;
            Step = 2;
        }
        catch (ApiException ex)
        {
            ErrorMessage = string.IsNullOrWhiteSpace(ex.Message)
                ? Localized("Forgot_ErrInvalidCode")
                : ex.Message;
        }
        catch (Exception ex)
        {
            ErrorMessage = string.Format(CultureInfo.CurrentCulture, Localized("Forgot_ErrGeneric"), ex.Message);
        }
        finally
        {
            IsBusy = false;
            NotifyCommandStates();
        }
    }

    /// <summary>
    /// Only the length of the code is rechecked here; it was already verified as digits on the code
    /// step.
    /// </summary>
    private bool CanResetPassword() =>
        !IsBusy &&
        !string.IsNullOrWhiteSpace(Email) &&
        Code.Trim().Length == 6 &&
        !string.IsNullOrWhiteSpace(NewPassword) &&
        !string.IsNullOrWhiteSpace(ConfirmPassword);

    [RelayCommand(CanExecute = nameof(CanResetPassword))]
    private async Task ResetPasswordAsync()
    {
        ErrorMessage = string.Empty;
        InfoMessage = string.Empty;

        // The mismatch check runs first, so "abc"/"abd" reports a mismatch and "abc"/"abc" reports
        // too short.
        if (NewPassword != ConfirmPassword)
        {
            ErrorMessage = Localized("Forgot_ErrPasswordMismatch");
            return;
        }

        // The length is counted in UTF-16 characters on the untrimmed password.
        if (NewPassword.Length < 8)
        {
            ErrorMessage = Localized("Forgot_ErrPasswordTooShort");
            return;
        }

        IsBusy = true;
        try
        {
            // The password fields are sent as typed, untrimmed, unlike the email and the code.
            var dto = new ResetPasswordDto(Email.Trim(), Code.Trim(), NewPassword, ConfirmPassword);
            var result = await _authService.ResetPasswordAsync(dto);
            if (result is null)
            {
                ErrorMessage = Localized("Forgot_ErrResetFailed");
                return;
            }

            // The cooldown is meaningless once the password has been reset.
            StopResendTimer();
            Step = 3;
        }
        catch (ApiException ex)
        {
            ErrorMessage = string.IsNullOrWhiteSpace(ex.Message)
                ? Localized("Forgot_ErrResetFailed")
                : ex.Message;
        }
        catch (Exception ex)
        {
            ErrorMessage = string.Format(CultureInfo.CurrentCulture, Localized("Forgot_ErrGeneric"), ex.Message);
        }
        finally
        {
            IsBusy = false;
            NotifyCommandStates();
        }
    }

    private void ApplyCodeIssued(ForgotPasswordResponseDto? result)
    {
        // A null result or a non-positive value falls back to 45 seconds; a result of 30 gives 30.
        var seconds = result?.ResendAvailableInSeconds > 0
            ? result.ResendAvailableInSeconds
            : 45;
        StartResendCooldown(seconds);

        var message = result?.Message;
        // Only a null message falls back; an empty server message is kept as is.
        InfoMessage = message ?? Localized("Forgot_CodeSentGeneric");
    }

    private void StartResendCooldown(int seconds)
    {
        // Negative values clamp to 0. The timer is stopped before restarting so that a running
        // countdown starts again from the full value.
        _resendSecondsRemaining = Math.Max(0, seconds);
        ResendCooldownSeconds = _resendSecondsRemaining;
        _resendTimer.Stop();
        if (_resendSecondsRemaining > 0)
        {
            _resendTimer.Start();
        }
        // The ResendCooldownSeconds setter refreshes only the dependent properties, not the
        // command, and it raises nothing when the value is unchanged, so both are raised
        // explicitly here.
        ResendCodeCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(ResendButtonText));
    }

    private void TickResendCooldown()
    {
        // Guards against a tick already queued after the countdown reached zero.
        if (_resendSecondsRemaining <= 0)
        {
            StopResendTimer();
            return;
        }

        _resendSecondsRemaining--;
        // Starting from 3, the ticks yield 2, 1 and 0, and the third tick stops the timer, which
        // re-enables resend.
        ResendCooldownSeconds = _resendSecondsRemaining;

        if (_resendSecondsRemaining <= 0)
        {
            StopResendTimer();
        }
    }

    private void StopResendTimer()
    {
        _resendTimer.Stop();
        _resendSecondsRemaining = 0;
        ResendCooldownSeconds = 0;
        ResendCodeCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(ResendButtonText));
    }

    private void ResetState()
    {
        // Also zeroes the cooldown, so a new session can resend immediately.
        StopResendTimer();
        Step = 0;
        Code = string.Empty;
        NewPassword = string.Empty;
        ConfirmPassword = string.Empty;
        ErrorMessage = string.Empty;
        InfoMessage = string.Empty;
        IsBusy = false;
    }

    private void NotifyCommandStates()
    {
        SendCodeCommand.NotifyCanExecuteChanged();
        ResendCodeCommand.NotifyCanExecuteChanged();
        VerifyCodeCommand.NotifyCanExecuteChanged();
        ResetPasswordCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Each input change, and each change of IsBusy, re-evaluates all four commands, because their
    /// CanExecute checks share these fields.
    /// </summary>
    partial void OnEmailChanged(string value) => NotifyCommandStates();

    partial void OnCodeChanged(string value) => NotifyCommandStates();

    partial void OnNewPasswordChanged(string value) => NotifyCommandStates();

    partial void OnConfirmPasswordChanged(string value) => NotifyCommandStates();

    partial void OnIsBusyChanged(bool value) => NotifyCommandStates();

    /// <summary>
    /// Loose check: any text that contains both '@' and '.' in any order passes, such as "a.b@c".
    /// </summary>
    private static bool LooksLikeEmail(string value) =>
        value.Contains('@', StringComparison.Ordinal) && value.Contains('.', StringComparison.Ordinal);

    private static string Localized(string key)
    {
        // Without a running application or a matching resource, the key itself is returned, so the
        // UI shows the raw key rather than throwing.
        return System.Windows.Application.Current?.Resources[key] as string ?? key;
    }
}
