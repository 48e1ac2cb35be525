/*
 * Bounds paging and the lengths of the text filters used when listing hired candidates;
 * OnboardingStatus and DateRange are plain strings here, so only their length is checked, not
 * their content.
 */
namespace HRSystem.Application.Validators
{
    using FluentValidation;
    using HRSystem.Application.DTOs.Recruitment;

    /// <summary>
    /// Validator for <see cref="RecruitmentHiredFilterDto"/>.
    /// </summary>
    public class RecruitmentHiredFilterValidator : AbstractValidator<RecruitmentHiredFilterDto>
    {
        public RecruitmentHiredFilterValidator()
        {
            // Page must be at least 1, so 0 is a rejected request rather than the first page.
            this.RuleFor(x => x.Page)
                .GreaterThan(0);

            this.RuleFor(x => x.PageSize)
                .InclusiveBetween(1, 200);

            this.RuleFor(x => x.Search)
                .MaximumLength(100);

            this.RuleFor(x => x.OnboardingStatus)
                .MaximumLength(50);

            this.RuleFor(x => x.JobTitle)
                .MaximumLength(200);

            this.RuleFor(x => x.DateRange)
                .MaximumLength(50);
        }
    }
}
