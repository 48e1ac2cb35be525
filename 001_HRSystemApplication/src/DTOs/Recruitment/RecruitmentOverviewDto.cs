namespace HRSystem.Application.DTOs.Recruitment;

/// <summary>Single pipeline stage count for funnel display.</summary>
public record RecruitmentPipelineStageDto(
    string Name,
    int Count,
    bool IsActive,
    string Color);

/// <summary>Active job vacancy row for recruitment dashboard.</summary>
public record RecruitmentActiveJobDto(
    string Title,
    string Department,
    int Applicants,
    string DaysOpen,
    string Status);

/// <summary>Upcoming interview item for the interview schedule widget.</summary>
public record RecruitmentUpcomingInterviewDto(
    string Name,
    string Role,
    string Time,
    string AvatarColor,
    string Initials);
