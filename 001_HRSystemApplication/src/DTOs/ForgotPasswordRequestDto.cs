/*
 * Positional record holding the one email value of a forgot-password request.
 */
using System.ComponentModel.DataAnnotations;

namespace HRSystem.Application.DTOs;

public record ForgotPasswordRequestDto(string Email);
