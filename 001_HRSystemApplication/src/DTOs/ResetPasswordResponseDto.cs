/*
 * Result record wrapping a single message for the password reset outcome.
 */
namespace HRSystem.Application.DTOs;

public record ResetPasswordResponseDto(string Message);
