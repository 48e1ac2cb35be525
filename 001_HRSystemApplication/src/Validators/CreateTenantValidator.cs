/*
 * Validates tenant creation input, requiring name, domain, database name and database server, each
 * with a length cap.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class CreateTenantValidator : AbstractValidator<CreateTenantDto>
{
    public CreateTenantValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(x => x.Domain)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(x => x.DatabaseName)
            .NotEmpty()
            .MaximumLength(100);

        RuleFor(x => x.DatabaseServer)
            .NotEmpty()
            .MaximumLength(200);

        // User name and password are optional here; a null or empty value passes, and only
        // over-long values fail.
        RuleFor(x => x.UserName)
            .MaximumLength(100);

        RuleFor(x => x.Password)
            .MaximumLength(100);
    }
}
