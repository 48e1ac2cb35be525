/*
 * Decides whether the current tenant's subscription plan allows adding a given number of
 * employees. Both public methods read the tenant's maximum employee count from the plan feature
 * service. A request of zero or less, or a plan with no maximum, is accepted, and the result
 * reports only the active count. Otherwise ValidateEmployeeCreationAsync compares the active count
 * plus the request against the maximum, while ReserveEmployeeCreationAsync lets the quota guard
 * decide. Rejections from either method go through BuildLimitExceededResult, which logs a warning
 * and returns a failed result with an error code.
 */
using Microsoft.Extensions.Logging;
using HRSystem.Application.Interfaces;

namespace HRSystem.Application.Services;

public class SubscriptionLimitService : ISubscriptionLimitService
{
    private readonly IPlanFeatureService _planFeatureService;
    private readonly ITenantProvider _tenantProvider;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IEmployeeQuotaGuard _employeeQuotaGuard;
    private readonly ILogger<SubscriptionLimitService> _logger;

    public SubscriptionLimitService(
        IPlanFeatureService planFeatureService,
        ITenantProvider tenantProvider,
        IEmployeeRepository employeeRepository,
        IEmployeeQuotaGuard employeeQuotaGuard,
        ILogger<SubscriptionLimitService> logger)
    {
        _planFeatureService = planFeatureService;
        _tenantProvider = tenantProvider;
        _employeeRepository = employeeRepository;
        _employeeQuotaGuard = employeeQuotaGuard;
        _logger = logger;
    }

    public async Task<SubscriptionLimitValidationResult> ValidateEmployeeCreationAsync(int additionalEmployees = 1)
    {
        // A non-positive request is accepted before the tenant or plan is looked up, so this
        // result never carries a maximum.
        if (additionalEmployees <= 0)
        {
            var currentCount = await _employeeRepository.GetActiveCountAsync();
            return new SubscriptionLimitValidationResult(true, null, null, null, currentCount);
        }

        var tenantId = _tenantProvider.GetCurrentTenantId();
        var maxEmployees = await _planFeatureService.GetTenantMaxEmployeesAsync(tenantId);

        // A null maximum means the plan sets no employee limit, so any request passes.
        if (maxEmployees == null)
        {
            var currentCount = await _employeeRepository.GetActiveCountAsync();
            return new SubscriptionLimitValidationResult(true, null, null, null, currentCount);
        }

        var currentActiveEmployees = await _employeeRepository.GetActiveCountAsync();
        // The limit is inclusive: with a maximum of 10 and 9 active, a request of 1 gives 10 and
        // passes, while a request of 2 gives 11 and is rejected.
        if (currentActiveEmployees + additionalEmployees <= maxEmployees.Value)
        {
            return new SubscriptionLimitValidationResult(true, null, null, maxEmployees, currentActiveEmployees);
        }

        return BuildLimitExceededResult(tenantId, additionalEmployees, maxEmployees.Value, currentActiveEmployees);
    }

    public async Task<SubscriptionLimitValidationResult> ReserveEmployeeCreationAsync(int additionalEmployees = 1, CancellationToken cancellationToken = default)
    {
        if (additionalEmployees <= 0)
        {
            var currentCount = await _employeeRepository.GetActiveCountAsync();
            return new SubscriptionLimitValidationResult(true, null, null, null, currentCount);
        }

        var tenantId = _tenantProvider.GetCurrentTenantId();
        var maxEmployees = await _planFeatureService.GetTenantMaxEmployeesAsync(tenantId);

        if (maxEmployees == null)
        {
            var currentCount = await _employeeRepository.GetActiveCountAsync();
            return new SubscriptionLimitValidationResult(true, null, null, null, currentCount);
        }

        // Here the guard alone decides whether the request fits within the maximum. The active
        // count is queried after the guard call and is used only to fill in the result.
        var reserved = await _employeeQuotaGuard.TryReserveAsync(additionalEmployees, maxEmployees, cancellationToken);
        var activeCount = await _employeeRepository.GetActiveCountAsync();

        if (!reserved)
        {
            return BuildLimitExceededResult(tenantId, additionalEmployees, maxEmployees.Value, activeCount);
        }

        return new SubscriptionLimitValidationResult(true, null, null, maxEmployees, activeCount);
    }

    private SubscriptionLimitValidationResult BuildLimitExceededResult(
        Guid tenantId,
        int additionalEmployees,
        int maxEmployees,
        int currentCount)
    {
        // The user-facing message states only the maximum. The warning log also records the
        // tenant, the current count and the requested number, and the caller gets the fixed code
        // EMPLOYEE_LIMIT_EXCEEDED.
        var message = $"Your subscription allows up to {maxEmployees} employees. Please upgrade your plan to add more employees.";

        _logger.LogWarning(
            "Employee limit exceeded for tenant {TenantId}: current {CurrentCount}, requested additional {AdditionalEmployees}, max {MaxEmployees}",
            tenantId, currentCount, additionalEmployees, maxEmployees);

        return new SubscriptionLimitValidationResult(
            false,
            message,
            "EMPLOYEE_LIMIT_EXCEEDED",
            maxEmployees,
            currentCount);
    }
}
