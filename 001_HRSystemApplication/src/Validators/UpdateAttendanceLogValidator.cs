/*
 * Validates an attendance log edit: the id, employee and date are required, and notes are capped
 * at 500 characters.
 */
using FluentValidation;
using HRSystem.Application.DTOs.Attendance;

namespace HRSystem.Application.Validators;

public class UpdateAttendanceLogValidator : AbstractValidator<UpdateAttendanceLogDto>
{
    public UpdateAttendanceLogValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        RuleFor(x => x.EmployeeId).NotEmpty();
        RuleFor(x => x.Date).NotEmpty();
        RuleFor(x => x.Notes).MaximumLength(500);
    }
}
