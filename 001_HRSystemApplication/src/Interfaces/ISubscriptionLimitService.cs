/*
 * Checks employee creation against subscription limits, either validating or reserving capacity
 * for a count that defaults to one.
 */
namespace HRSystem.Application.Interfaces;

public interface ISubscriptionLimitService
{
    /// <summary>
    /// Shared error code for an exceeded employee limit.
    /// </summary>
    public const string EmployeeLimitExceededCode = "EMPLOYEE_LIMIT_EXCEEDED";
    Task<SubscriptionLimitValidationResult> ValidateEmployeeCreationAsync(int additionalEmployees = 1);

    Task<SubscriptionLimitValidationResult> ReserveEmployeeCreationAsync(
        int additionalEmployees = 1,
        CancellationToken cancellationToken = default);
}
