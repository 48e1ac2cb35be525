using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Recruitment;

/// <summary>
/// Payload for scheduling an interview for an ATS application (HR / authorized users).
/// </summary>
public record CreateRecruitmentInterviewDto(
    Guid RecruitmentApplicationId,
    string Title,
    DateTime ScheduledStartUtc,
    DateTime? ScheduledEndUtc,
    RecruitmentInterviewType InterviewType,
    string? MeetingLinkOrLocation,
    string? Notes,
    List<Guid> InterviewerEmployeeIds);
