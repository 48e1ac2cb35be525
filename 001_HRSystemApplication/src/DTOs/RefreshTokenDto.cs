/*
 * Wraps one refresh token string in an immutable record with value equality.
 */
namespace HRSystem.Application.DTOs;

public record RefreshTokenDto(string RefreshToken);
