/*
 * Requires the identifier of the attendance exception being resolved and limits the optional
 * resolution notes to 500 characters; null notes pass.
 */
namespace HRSystem.Application.Validators
{
    using FluentValidation;
    using HRSystem.Application.DTOs.Attendance;

    /// <summary>
    /// Validates <see cref="ResolveAttendanceExceptionDto"/> instances.
    /// </summary>
    public class ResolveAttendanceExceptionValidator : AbstractValidator<ResolveAttendanceExceptionDto>
    {
        public ResolveAttendanceExceptionValidator()
        {
            this.RuleFor(x => x.Id)
                .NotEmpty();

            this.RuleFor(x => x.Notes)
                .MaximumLength(500);
        }
    }
}
