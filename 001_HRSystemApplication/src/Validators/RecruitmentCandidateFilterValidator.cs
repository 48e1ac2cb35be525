/*
 * Limits the paging and text filters for listing recruitment candidates; the text fields are
 * checked only for length, so a null filter passes and any content within the limit is accepted.
 */
namespace HRSystem.Application.Validators
{
    using FluentValidation;
    using HRSystem.Application.DTOs.Recruitment;

    /// <summary>
    /// Validator for <see cref="RecruitmentCandidateFilterDto"/>.
    /// </summary>
    public class RecruitmentCandidateFilterValidator : AbstractValidator<RecruitmentCandidateFilterDto>
    {
        public RecruitmentCandidateFilterValidator()
        {
            this.RuleFor(x => x.Page)
                .GreaterThan(0);

            // PageSize 0 or 201 fails; 1 and 200 pass.
            this.RuleFor(x => x.PageSize)
                .InclusiveBetween(1, 200);

            this.RuleFor(x => x.Search)
                .MaximumLength(100);

            this.RuleFor(x => x.Stage)
                .MaximumLength(50);

            this.RuleFor(x => x.DateRange)
                .MaximumLength(50);

            this.RuleFor(x => x.JobTitle)
                .MaximumLength(200);
        }
    }
}
