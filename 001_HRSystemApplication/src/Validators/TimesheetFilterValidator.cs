/*
 * Validates timesheet list filters: the optional ids and date range are checked only when present,
 * while the paging limits always apply.
 */
using FluentValidation;
using HRSystem.Application.DTOs.Attendance;

namespace HRSystem.Application.Validators;

public class TimesheetFilterValidator : AbstractValidator<TimesheetFilterDto>
{
    public TimesheetFilterValidator()
    {
        RuleFor(x => x.SearchTerm)
            .MaximumLength(100);

        RuleFor(x => x.EmployeeId)
            .Must(id => id != Guid.Empty)
            .When(x => x.EmployeeId.HasValue)
            .WithMessage("Employee ID cannot be empty");

        RuleFor(x => x.DepartmentId)
            .Must(id => id != Guid.Empty)
            .When(x => x.DepartmentId.HasValue)
            .WithMessage("Department ID cannot be empty");

        // Runs only when both dates are given; an equal start and end passes, and an end before
        // the start fails.
        RuleFor(x => x.PeriodEnd)
            .GreaterThanOrEqualTo(x => x.PeriodStart)
            .When(x => x.PeriodStart.HasValue && x.PeriodEnd.HasValue)
            .WithMessage("Period end must be on or after period start");

        RuleFor(x => x.Page)
            .GreaterThan(0);

        // A page size of 0 or 250 fails; 1 and 200 pass.
        RuleFor(x => x.PageSize)
            .InclusiveBetween(1, 200);

        RuleFor(x => x.SortBy)
            .MaximumLength(50);
    }
}
