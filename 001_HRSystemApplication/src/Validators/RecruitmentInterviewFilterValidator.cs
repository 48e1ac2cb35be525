/*
 * Bounds paging and the lengths of the text filters for listing interviews; Status and
 * InterviewType are checked only as strings of up to 50 characters, so unknown values are not
 * rejected here.
 */
namespace HRSystem.Application.Validators
{
    using FluentValidation;
    using HRSystem.Application.DTOs.Recruitment;

    /// <summary>
    /// Validator for <see cref="RecruitmentInterviewFilterDto"/>.
    /// </summary>
    public class RecruitmentInterviewFilterValidator : AbstractValidator<RecruitmentInterviewFilterDto>
    {
        public RecruitmentInterviewFilterValidator()
        {
            this.RuleFor(x => x.Page)
                .GreaterThan(0);

            // Page sizes above 200 fail.
            this.RuleFor(x => x.PageSize)
                .InclusiveBetween(1, 200);

            this.RuleFor(x => x.Search)
                .MaximumLength(100);

            this.RuleFor(x => x.Status)
                .MaximumLength(50);

            this.RuleFor(x => x.InterviewType)
                .MaximumLength(50);

            this.RuleFor(x => x.JobTitle)
                .MaximumLength(200);
        }
    }
}
