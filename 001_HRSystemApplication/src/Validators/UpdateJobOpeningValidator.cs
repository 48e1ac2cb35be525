/*
 * Checks an update to a job opening before it is applied. Title and location must be filled in and
 * are length-capped, and vacancies must be positive. Department and position IDs are optional, but
 * if sent they must not be Guid.Empty.
 */
using System;
using FluentValidation;
using HRSystem.Application.DTOs.Recruitment;

namespace HRSystem.Application.Validators;

public class UpdateJobOpeningValidator : AbstractValidator<UpdateJobOpeningDto>
{
    public UpdateJobOpeningValidator()
    {
        _ = RuleFor(x => x.Title)
            .NotEmpty()
            .MaximumLength(200);

        _ = RuleFor(x => x.Location)
            .NotEmpty()
            .MaximumLength(100);

        // Zero vacancies fails, so 1 is the smallest count accepted.
        _ = RuleFor(x => x.Vacancies)
            .GreaterThan(0);

        _ = RuleFor(x => x.Description)
            .MaximumLength(2000);

        _ = RuleFor(x => x.DepartmentId)
            .Must(id => id != Guid.Empty)
            .When(x => x.DepartmentId.HasValue)
            .WithMessage("Department ID cannot be empty");

        _ = RuleFor(x => x.PositionId)
            .Must(id => id != Guid.Empty)
            .When(x => x.PositionId.HasValue)
            .WithMessage("Position ID cannot be empty");

        _ = RuleFor(x => x.DepartmentName)
            .MaximumLength(100);
    }
}
