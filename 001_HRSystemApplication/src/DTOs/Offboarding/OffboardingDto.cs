/*
 * Request records for completing an offboarding task and starting an employee's offboarding.
 */
using System;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Offboarding
{
    // ========================================
    // TASK DTOs
    // ========================================

    public record CompleteOffboardingTaskDto(
        Guid TaskId
    );

    /// <summary>
    /// The date, reason and template are nullable but have no defaults, so callers must still pass
    /// each one.
    /// </summary>
    public record StartOffboardingDto(
        Guid EmployeeId,
        DateTime? TerminationDate,
        string? TerminationReason,
        Guid? TemplateId
    );
}
