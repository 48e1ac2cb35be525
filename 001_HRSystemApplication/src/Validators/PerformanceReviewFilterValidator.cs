/*
 * Checks the query options for listing performance reviews: paging must be valid, and each
 * optional filter is checked only when it is supplied, so a request without filters passes on
 * paging alone. Scores are checked against the 1 to 5 scale and, when both are given, against each
 * other.
 */
namespace HRSystem.Application.Validators
{
    using System;
    using FluentValidation;
    using HRSystem.Application.DTOs.Performance;

    /// <summary>
    /// Validator for <see cref="PerformanceReviewFilterDto"/>.
    /// </summary>
    public class PerformanceReviewFilterValidator : AbstractValidator<PerformanceReviewFilterDto>
    {
        public PerformanceReviewFilterValidator()
        {
            // Pages count from 1, and PageSize must fall in 1 to 200, so 0 or 201 is rejected.
            RuleFor(x => x.Page).GreaterThan(0);
            RuleFor(x => x.PageSize).InclusiveBetween(1, 200);

            // A SearchTerm made only of whitespace skips the length limit.
            When(x => !string.IsNullOrWhiteSpace(x.SearchTerm), () =>
            {
                RuleFor(x => x.SearchTerm).MaximumLength(100);
            });

            When(x => x.CycleId.HasValue, () =>
            {
                RuleFor(x => x.CycleId)
                    .Must(id => id != Guid.Empty)
                    .WithMessage("Cycle ID cannot be empty");
            });

            When(x => x.DepartmentId.HasValue, () =>
            {
                RuleFor(x => x.DepartmentId)
                    .Must(id => id != Guid.Empty)
                    .WithMessage("Department ID cannot be empty");
            });

            When(x => x.Status.HasValue, () =>
            {
                RuleFor(x => x.Status).IsInEnum();
            });

            When(x => x.MinScore.HasValue, () =>
            {
                RuleFor(x => x.MinScore).InclusiveBetween(1, 5);
            });

            When(x => x.MaxScore.HasValue, () =>
            {
                RuleFor(x => x.MaxScore).InclusiveBetween(1, 5);
            });

            // With both bounds given, MinScore 4 and MaxScore 3 fail here even though each is
            // within 1 to 5.
            When(x => x.MinScore.HasValue && x.MaxScore.HasValue, () =>
            {
                RuleFor(x => x.MaxScore)
                    .GreaterThanOrEqualTo(x => x.MinScore)
                    .WithMessage("Max score must be greater than or equal to min score");
            });
        }
    }
}
