/*
 * Stages a recruitment application moves through, from applied to hired.
 */
namespace HRSystem.Domain.Enums;

public enum RecruitmentApplicationStage
{
    Applied = 0,
    Screening = 1,
    Technical = 2,
    HrInterview = 3,
    Offer = 4,
    Hired = 5,
}
