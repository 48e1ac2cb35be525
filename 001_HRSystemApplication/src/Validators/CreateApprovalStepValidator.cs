/*
 * Rejects a new approval step unless its order is at least 1 and its name is present and at most
 * 200 characters.
 */
using FluentValidation;
using HRSystem.Application.DTOs.ApprovalWorkflow;

namespace HRSystem.Application.Validators;

public class CreateApprovalStepValidator : AbstractValidator<CreateApprovalStepDto>
{
    public CreateApprovalStepValidator()
    {
        RuleFor(x => x.StepOrder)
            .GreaterThan(0);

        RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(200);
    }
}
