/*
 * Checks a request to send a period's timesheets to payroll: both period bounds must be set, the
 * period may not end before it starts, and listed timesheet IDs may not be empty.
 */
namespace HRSystem.Application.Validators
{
    using System;
    using FluentValidation;
    using HRSystem.Application.DTOs.Attendance;

    /// <summary>
    /// Validates <see cref="SendToPayrollDto"/> instances.
    /// </summary>
    public class SendToPayrollValidator : AbstractValidator<SendToPayrollDto>
    {
        public SendToPayrollValidator()
        {
            this.RuleFor(x => x.PeriodStart)
                .NotEmpty();

            this.RuleFor(x => x.PeriodEnd)
                .NotEmpty()
                .GreaterThanOrEqualTo(x => x.PeriodStart);

            // An empty list passes, since there are no elements to check.
            this.RuleForEach(x => x.TimesheetIds)
                .Must(id => id != Guid.Empty)
                .When(x => x.TimesheetIds != null)
                .WithMessage("Timesheet IDs cannot contain empty values");
        }
    }
}
