/*
 * Stages of a performance review, from not started to completed.
 */
namespace HRSystem.Domain.Enums;

public enum PerformanceReviewStatus
{
    NotStarted = 0,
    Draft = 1,
    InProgress = 2,
    PendingApproval = 3,
    Completed = 4,
}
