/*
 * Builds the subject and plain-text body of each kind of notification and passes them to one
 * private SMTP sender. Every public method goes through SendAsync. SendAsync returns false instead
 * of throwing when no SMTP host is set, or when sending fails with one of the exception types it
 * catches. Callers therefore learn of such a failure only from the returned bool and the log.
 */
using System.Net;
using System.Net.Mail;
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// Sends plain-text mail over SMTP with <see cref="EmailSettings"/>; a failure is logged and
/// reported as false.
/// </summary>
public class EmailService : IEmailService
{
    /// <summary>
    /// Read once from the options at construction. Every send takes its host, port, SSL flag,
    /// credentials and sender address from here.
    /// </summary>
    private readonly EmailSettings _settings;
    private readonly ILogger<EmailService> _logger;

    public EmailService(IOptions<EmailSettings> settings, ILogger<EmailService> logger)
    {
        _settings = settings.Value;
        _logger = logger;
    }

    /// <summary>
    /// The set-password line is added only when a link is given; a null or empty link leaves just
    /// the sign-in address and temporary password.
    /// </summary>
    public Task<bool> SendEmployeeInvitationAsync(string employeeEmail, string employeeName, string temporaryPassword,
        string passwordSetupLink, string appUrl, string companyName = "HR System") =>
        SendAsync(employeeEmail, $"Welcome to {companyName}",
            $"Hello {employeeName},\n\nAn account has been created for you at {companyName}.\n\n" +
            $"Sign in at: {appUrl}\nE-mail: {employeeEmail}\nTemporary password: {temporaryPassword}\n" +
            (string.IsNullOrEmpty(passwordSetupLink) ? "" : $"Set your password: {passwordSetupLink}\n") +
            "\nPlease change your password after signing in.");

    public Task<bool> SendPasswordResetAsync(string email, string resetLink, string userName) =>
        SendAsync(email, "Reset your password",
            $"Hello {userName},\n\nReset your password here: {resetLink}\n\nIf you did not ask for this, ignore this e-mail.");

    /// <summary>
    /// expiryMinutes only goes into the text; nothing here makes the code expire.
    /// </summary>
    public Task<bool> SendPasswordResetCodeAsync(string email, string code, string userName, int expiryMinutes = 10) =>
        SendAsync(email, "Your password reset code",
            $"Hello {userName},\n\nYour verification code is {code}. It expires in {expiryMinutes} minutes.\n\n" +
            "If you did not ask for this, ignore this e-mail.");

    /// <summary>
    /// The notes paragraph is appended only when notes is neither null nor empty.
    /// </summary>
    public Task<bool> SendRecruitmentStageUpdateAsync(string candidateEmail, string candidateName, string jobTitle, string stage,
        string? notes) =>
        SendAsync(candidateEmail, $"Your application for {jobTitle}",
            $"Hello {candidateName},\n\nYour application for {jobTitle} has moved to the {stage} stage.\n" +
            (string.IsNullOrEmpty(notes) ? "" : $"\n{notes}\n"));

    private async Task<bool> SendAsync(string to, string subject, string body)
    {
        // Without a host no client is created and nothing is attempted; the call is logged as a
        // warning and reported as not sent.
        if (string.IsNullOrWhiteSpace(_settings.SmtpHost))
        {
            _logger.LogWarning("E-mail to {To} not sent: EmailSettings:SmtpHost is not configured", to);
            return false;
        }

        try
        {
            using var client = new SmtpClient(_settings.SmtpHost, _settings.SmtpPort) { EnableSsl = _settings.EnableSsl };
            // Credentials are attached only when a user name is set, so an empty user name sends
            // without authentication.
            if (!string.IsNullOrEmpty(_settings.Username))
                client.Credentials = new NetworkCredential(_settings.Username, _settings.Password);
            using var message = new MailMessage(new MailAddress(_settings.FromEmail, _settings.FromName), new MailAddress(to))
            {
                Subject = subject,
                Body = body
            };
            await client.SendMailAsync(message);
            return true;
        }
        catch (Exception ex) when (ex is SmtpException or InvalidOperationException or FormatException)
        {
            // Only SMTP, invalid-operation and format errors become false; any other exception
            // reaches the caller.
            _logger.LogError(ex, "Failed to send e-mail to {To}", to);
            return false;
        }
    }
}
