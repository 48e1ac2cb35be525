/*
 * Input carrying email, code and the new password entered twice.
 */
namespace HRSystem.Application.DTOs;

/// <summary>
/// The record only stores both password fields; nothing in it compares them.
/// </summary>
public record ResetPasswordDto(string Email, string Code, string NewPassword, string ConfirmNewPassword);
