/*
 * Requires a refresh token that is not null, empty or whitespace, and at most 500 characters long.
 */
namespace HRSystem.Application.Validators
{
    using FluentValidation;
    using HRSystem.Application.DTOs;

    /// <summary>
    /// Validator for <see cref="RefreshTokenDto"/>.
    /// </summary>
    public class RefreshTokenValidator : AbstractValidator<RefreshTokenDto>
    {
        public RefreshTokenValidator()
        {
            RuleFor(x => x.RefreshToken).NotEmpty().MaximumLength(500);
        }
    }
}
