/*
 * Names four tenant error kinds; Unauthorized, declared first, is the enum's default value 0.
 */
namespace HRSystem.Client.Services;

public enum TenantErrorType
{
    Unauthorized,
    TenantNotFound,
    TenantInactive,
    SubscriptionExpired
}
