namespace HRSystem.Application.Interfaces;

/// <summary>
/// Runs a unit of work within the tenant database execution strategy and ambient transaction.
/// </summary>
public interface ITenantTransactionCoordinator
{
    /// <summary>
    /// The action's own result is handed back to the caller.
    /// </summary>
    Task<T> ExecuteInTransactionAsync<T>(
        Func<Task<T>> action,
        CancellationToken cancellationToken = default);
}
