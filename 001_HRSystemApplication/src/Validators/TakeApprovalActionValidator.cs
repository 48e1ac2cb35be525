/*
 * Validates an approval action: the action must be one of three statuses, and the comment is at
 * most 1000 characters.
 */
using FluentValidation;
using HRSystem.Application.DTOs.ApprovalWorkflow;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Validators;

public class TakeApprovalActionValidator : AbstractValidator<TakeApprovalActionDto>
{
    public TakeApprovalActionValidator()
    {
        // IsInEnum rejects undefined numbers first; the custom message attaches only to the Must
        // check, so other defined statuses fail with it.
        RuleFor(x => x.Action)
            .IsInEnum()
            .Must(a => a == ApprovalStatus.Approved || a == ApprovalStatus.Rejected || a == ApprovalStatus.Escalated)
            .WithMessage("Action must be Approved, Rejected, or Escalated");

        RuleFor(x => x.Comment)
            .MaximumLength(1000);
    }
}
