/*
 * Priority of a goal, with numbers rising from low to high.
 */
namespace HRSystem.Domain.Enums;

public enum GoalPriority
{
    Low = 0,
    Medium = 1,
    High = 2,
}
