using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Common;

/// <summary>
/// Product-level trial rules shared by hosted and standalone registration.
/// </summary>
public static class TrialDefaults
{
    public const int DurationDays = 14;

    public static SubscriptionPlan Plan => SubscriptionPlan.Trial;

    /// <summary>
    /// Counts from the current moment, not from midnight.
    /// </summary>
    public static DateTime CalculateExpireDateUtc() => DateTime.UtcNow.AddDays(DurationDays);

    /// <summary>
    /// Active trial tenant — equals <see cref="SubscriptionPlan.Trial"/> with an unexpired date.
    /// </summary>
    public static bool IsActiveTrial(Tenant tenant)
    {
        if (tenant.Plan != SubscriptionPlan.Trial)
            return false;

        if (!tenant.ExpireDate.HasValue || tenant.IsSubscriptionExpired())
            return false;

        // New tenants use 14+1 day expire; still trial if expire is within trial window
        var daysFromCreate = (tenant.ExpireDate.Value - tenant.CreatedAt).TotalDays;
        // Allows up to 15 days. An expiry 14.5 days after creation counts as trial, one at 30 days
        // does not, and one at or before creation is rejected.
        return daysFromCreate > 0 && daysFromCreate <= DurationDays + 1;
    }

    public static int? GetDaysRemaining(Tenant tenant)
    {
        if (!tenant.ExpireDate.HasValue || tenant.IsSubscriptionExpired())
            return null;

        // Does not check the plan. Ceiling rounds up, so 0.2 days left reports 1.
        var days = (int)Math.Ceiling((tenant.ExpireDate.Value - DateTime.UtcNow).TotalDays);
        return days > 0 ? days : 0;
    }
}
