/*
 * Requires a token that is present and at most 4000 characters long.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class ValidateTokenValidator : AbstractValidator<ValidateTokenDto>
{
    public ValidateTokenValidator()
    {
        // NotEmpty also rejects whitespace-only strings.
        RuleFor(x => x.Token)
            .NotEmpty().WithMessage("{PropertyName} is required")
            .MaximumLength(4000).WithMessage("{PropertyName} must not exceed {MaxLength} characters");
    }
}
