/*
 * Lifecycle of a review cycle, from draft to completed or cancelled.
 */
namespace HRSystem.Domain.Enums;

public enum ReviewCycleStatus
{
    Draft = 0,
    Active = 1,
    Completed = 2,
    Cancelled = 3,
}
