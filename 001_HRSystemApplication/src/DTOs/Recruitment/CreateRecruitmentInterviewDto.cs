using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Recruitment;

/// <summary>
/// Payload for scheduling an interview for an ATS application (HR / authorized users). A blank
/// title and a missing interviewer list may arrive as null.
/// </summary>
public record CreateRecruitmentInterviewDto(
    Guid RecruitmentApplicationId,
    string? Title,
    DateTime ScheduledStartUtc,
    DateTime? ScheduledEndUtc,
    RecruitmentInterviewType InterviewType,
    string? MeetingLinkOrLocation,
    string? Notes,
    List<Guid>? InterviewerEmployeeIds);
