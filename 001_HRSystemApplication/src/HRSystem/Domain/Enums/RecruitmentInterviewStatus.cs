/*
 * State of a recruitment interview: scheduled, completed or cancelled.
 */
namespace HRSystem.Domain.Enums;

public enum RecruitmentInterviewStatus
{
    Scheduled = 0,
    Completed = 1,
    Cancelled = 2,
}
