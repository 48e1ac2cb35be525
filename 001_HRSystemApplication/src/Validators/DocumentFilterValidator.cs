/*
 * Validates document search filters and paging values.
 */
using FluentValidation;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Validators;

public class DocumentFilterValidator : AbstractValidator<DocumentFilterDto>
{
    public DocumentFilterValidator()
    {
        RuleFor(x => x.SearchTerm)
            .MaximumLength(200);

        // A null employee id skips the check; only Guid.Empty is rejected.
        RuleFor(x => x.EmployeeId)
            .Must(id => id is null || id != Guid.Empty)
            .WithMessage("Employee ID cannot be empty")
            .When(x => x.EmployeeId.HasValue);

        // Page must be at least 1, so page 0 is rejected.
        RuleFor(x => x.Page)
            .GreaterThan(0);

        // A page size of 200 passes and 201 fails; zero is also rejected.
        RuleFor(x => x.PageSize)
            .InclusiveBetween(1, 200);

        RuleFor(x => x.SortBy)
            .MaximumLength(100);
    }
}
