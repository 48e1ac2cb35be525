/*
 * Input record pairing an email with the reset code to check.
 */
namespace HRSystem.Application.DTOs;

public record VerifyResetCodeDto(string Email, string Code);
