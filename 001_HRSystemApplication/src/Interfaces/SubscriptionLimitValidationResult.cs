namespace HRSystem.Application.Interfaces;

/// <summary>
/// Result of subscription limit validation
/// </summary>
public record SubscriptionLimitValidationResult(
    bool IsAllowed,
    string? ErrorMessage,
    string? ErrorCode,
    int? MaxEmployees,
    int CurrentCount
);
