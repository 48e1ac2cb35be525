/*
 * Mutable request to move an application to a stage; Stage defaults to empty, and notes and
 * interviewer ids may be null.
 */
using System;
using System.Collections.Generic;

namespace HRSystem.Application.DTOs.Recruitment;

public class TransitionRecruitmentStageDto
{
    public string Stage { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public List<Guid>? InterviewerEmployeeIds { get; set; }
    public bool SendEmailNotification { get; set; }
}
