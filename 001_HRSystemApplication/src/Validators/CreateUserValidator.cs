/*
 * Validates a new user's email, password and phone number, and hands password strength to the
 * injected policy service.
 */
using FluentValidation;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;

namespace HRSystem.Application.Validators;

public class CreateUserValidator : AbstractValidator<CreateUserDto>
{
    public CreateUserValidator(IPasswordPolicyService passwordPolicyService)
    {
        RuleFor(x => x.Email)
            .NotEmpty()
            .EmailAddress()
            .MaximumLength(200);

        RuleFor(x => x.Password)
            .NotEmpty()
            .MaximumLength(100)
            .Must(pass => passwordPolicyService.ValidatePassword(pass).IsSuccess)
            .WithMessage((_, pass) =>
                passwordPolicyService.ValidatePassword(pass).Error ?? "Password does not meet security policy requirements.");

        RuleFor(x => x.PhoneNumber)
            .MaximumLength(20);
    }
}
