namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service interface for sending emails
/// </summary>
public interface IEmailService
{
    /// <summary>
    /// Send employee invitation email with temporary password and password setup link
    /// </summary>
    Task<bool> SendEmployeeInvitationAsync(
        string employeeEmail,
        string employeeName,
        string temporaryPassword,
        string passwordSetupLink,
        string appUrl,
        string companyName = "HR System");

    /// <summary>
    /// Send password reset email
    /// </summary>
    Task<bool> SendPasswordResetAsync(
        string email,
        string resetLink,
        string userName);

    /// <summary>
    /// Send on-screen 6-digit password reset code (expires after <paramref name="expiryMinutes"/>).
    /// </summary>
    Task<bool> SendPasswordResetCodeAsync(
        string email,
        string code,
        string userName,
        int expiryMinutes = 10);

    /// <summary>
    /// Tell a candidate that their application moved to a new recruitment stage
    /// </summary>
    Task<bool> SendRecruitmentStageUpdateAsync(
        string candidateEmail,
        string candidateName,
        string jobTitle,
        string stage,
        string? notes);
}
