/*
 * Limits the paging and text options for listing policies; each text limit lets a null value
 * through, so only Page and PageSize must hold valid values.
 */
namespace HRSystem.Application.Validators
{
    using FluentValidation;
    using HRSystem.Application.DTOs;

    /// <summary>
    /// Validator for <see cref="PolicyFilterDto"/>.
    /// </summary>
    public class PolicyFilterValidator : AbstractValidator<PolicyFilterDto>
    {
        public PolicyFilterValidator()
        {
            this.RuleFor(x => x.SearchTerm)
                .MaximumLength(200);

            this.RuleFor(x => x.Category)
                .MaximumLength(100);

            // Page counts from 1.
            this.RuleFor(x => x.Page)
                .GreaterThan(0);

            this.RuleFor(x => x.PageSize)
                .InclusiveBetween(1, 200);

            this.RuleFor(x => x.SortBy)
                .MaximumLength(100);
        }
    }
}
