/*
 * Validates an account deletion request: the password must be present and at most 100 characters,
 * and the confirmation flag must be true.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class DeleteMyAccountValidator : AbstractValidator<DeleteMyAccountDto>
{
    public DeleteMyAccountValidator()
    {
        RuleFor(x => x.Password)
            .NotEmpty()
            .MaximumLength(100);

        RuleFor(x => x.ConfirmDeletion)
            .Equal(true)
            .WithMessage("You must confirm account deletion");
    }
}
