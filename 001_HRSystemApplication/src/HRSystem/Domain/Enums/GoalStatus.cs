/*
 * Progress states of a goal, from not started to cancelled.
 */
namespace HRSystem.Domain.Enums;

public enum GoalStatus
{
    NotStarted = 0,
    InProgress = 1,
    AtRisk = 2,
    Completed = 3,
    Cancelled = 4,
}
