/*
 * Checks a request to schedule an interview for a recruitment application. The application id must
 * be non-empty, text fields are length-capped, and the time window and interviewer ids are
 * checked.
 */
using FluentValidation;
using HRSystem.Application.DTOs.Recruitment;

namespace HRSystem.Application.Validators;

public class CreateRecruitmentInterviewValidator : AbstractValidator<CreateRecruitmentInterviewDto>
{
    public CreateRecruitmentInterviewValidator()
    {
        RuleFor(x => x.RecruitmentApplicationId)
            .NotEmpty();

        RuleFor(x => x.Title)
            .MaximumLength(200);

        // The start is compared with the clock at validation time, so the same DTO passes now and
        // fails once that moment has passed.
        RuleFor(x => x.ScheduledStartUtc)
            .Must(date => date > DateTime.UtcNow)
            .WithMessage("Interview start time must be in the future");

        RuleFor(x => x.ScheduledEndUtc)
            .Must((dto, end) => !end.HasValue || end.Value > dto.ScheduledStartUtc)
            .WithMessage("Interview end time must be after the start time")
            .When(x => x.ScheduledEndUtc.HasValue);

        RuleFor(x => x.MeetingLinkOrLocation)
            .MaximumLength(500);

        RuleFor(x => x.Notes)
            .MaximumLength(2000);

        // A null or empty interviewer list passes; only Guid.Empty entries are rejected.
        RuleForEach(x => x.InterviewerEmployeeIds)
            .Must(id => id != Guid.Empty)
            .WithMessage("Interviewer employee ID cannot be empty")
            .When(x => x.InterviewerEmployeeIds != null);
    }
}
