/*
 * Validates paging, search and sort input for user listing, bounding text lengths and page values.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class UserFilterValidator : AbstractValidator<UserFilterDto>
{
    public UserFilterValidator()
    {
        RuleFor(x => x.SearchTerm)
            .MaximumLength(200).WithMessage("{PropertyName} must not exceed {MaxLength} characters");

        RuleFor(x => x.Page)
            .GreaterThan(0).WithMessage("{PropertyName} must be greater than 0");

        // The bounds are inclusive: 1 and 200 pass, while 0 and 201 fail.
        RuleFor(x => x.PageSize)
            .InclusiveBetween(1, 200).WithMessage("{PropertyName} must be between {From} and {To}");

        // A null RoleId skips the rule, so only an explicit Guid.Empty is rejected.
        RuleFor(x => x.RoleId)
            .Must(id => id == null || id != Guid.Empty)
            .When(x => x.RoleId.HasValue)
            .WithMessage("Role ID cannot be empty");

        RuleFor(x => x.SortBy)
            .MaximumLength(100).WithMessage("{PropertyName} must not exceed {MaxLength} characters");
    }
}
