/*
 * Immutable record naming an interviewer by employee id, display name and email.
 */
using System;

namespace HRSystem.Application.DTOs.Recruitment;

public record RecruitmentInterviewerSummaryDto(
    Guid EmployeeId,
    string DisplayName,
    string Email
);
