/*
 * Requires the payroll run's target status to be a defined enum value, so undefined numeric values
 * fail.
 */
using FluentValidation;
using HRSystem.Application.DTOs.Payroll;

namespace HRSystem.Application.Validators;

public class TransitionPayrollRunValidator : AbstractValidator<TransitionPayrollRunDto>
{
    public TransitionPayrollRunValidator()
    {
        RuleFor(x => x.TargetStatus)
            .IsInEnum();
    }
}
