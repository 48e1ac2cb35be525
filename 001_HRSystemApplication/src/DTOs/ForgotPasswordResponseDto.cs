/*
 * Immutable positional record pairing a message with two integer countdowns: until a resend is
 * allowed and until the code expires.
 */
namespace HRSystem.Application.DTOs;

public record ForgotPasswordResponseDto(string Message, int ResendAvailableInSeconds, int CodeExpiresInSeconds);
