/*
 * Input record holding only the email address for requesting another reset code.
 */
namespace HRSystem.Application.DTOs;

public record ResendResetCodeDto(string Email);
