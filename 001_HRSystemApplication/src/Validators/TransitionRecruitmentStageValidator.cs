/*
 * Validates a recruitment stage change: a non-blank stage name of up to 50 characters and notes of
 * up to 2000.
 */
using FluentValidation;
using HRSystem.Application.DTOs.Recruitment;

namespace HRSystem.Application.Validators;

public class TransitionRecruitmentStageValidator : AbstractValidator<TransitionRecruitmentStageDto>
{
    public TransitionRecruitmentStageValidator()
    {
        RuleFor(x => x.Stage)
            .NotEmpty()
            .MaximumLength(50);

        RuleFor(x => x.Notes)
            .MaximumLength(2000);

        // Each listed interviewer id must be non-empty; a null list skips this check.
        RuleForEach(x => x.InterviewerEmployeeIds)
            .Must(id => id != Guid.Empty)
            .When(x => x.InterviewerEmployeeIds != null)
            .WithMessage("Interviewer employee ID cannot be empty");
    }
}
