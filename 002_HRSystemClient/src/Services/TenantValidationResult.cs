/*
 * Carries a tenant check's outcome, name, error text and an expiry flag.
 */
namespace HRSystem.Client.Services;

public record TenantValidationResult(
    bool IsValid,
    string? TenantName,
    string? ErrorMessage,
    bool IsExpired = false);
