/*
 * Requires both a workflow template id and an entity id on an approval submission; NotEmpty
 * rejects null, blank or default values.
 */
using FluentValidation;
using HRSystem.Application.DTOs.ApprovalWorkflow;

namespace HRSystem.Application.Validators;

public class SubmitForApprovalValidator : AbstractValidator<SubmitForApprovalDto>
{
    public SubmitForApprovalValidator()
    {
        RuleFor(x => x.WorkflowTemplateId)
            .NotEmpty();

        RuleFor(x => x.EntityId)
            .NotEmpty();
    }
}
