/*
 * Progress of onboarding: pending, in progress or completed, with fixed numbers.
 */
namespace HRSystem.Domain.Enums;

public enum RecruitmentOnboardingStatus
{
    Pending = 0,
    InProgress = 1,
    Completed = 2,
}
