/*
 * Result giving the verification flag, the email checked and the code's remaining lifetime.
 */
namespace HRSystem.Application.DTOs;

public record VerifyResetCodeResponseDto(
    bool Verified,
    string Email,
    int CodeExpiresInSeconds);
