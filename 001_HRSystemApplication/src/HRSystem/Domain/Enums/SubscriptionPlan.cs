/*
 * Subscription tiers, numbered upward from trial to enterprise.
 */
namespace HRSystem.Domain.Enums;

public enum SubscriptionPlan
{
    Trial = 0,
    Starter = 1,
    Growth = 2,
    Enterprise = 3,
}
