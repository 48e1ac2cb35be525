using HRSystem.Application.Common;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Applies EF migrations to the master catalog database on machine-wide launcher startup.
/// </summary>
public interface IMasterDatabaseMigrator
{
    /// <summary>
    /// Returns a list of strings inside a Result. Cancellation is optional.
    /// </summary>
    Task<Result<IReadOnlyList<string>>> ApplyPendingAsync(CancellationToken cancellationToken = default);
}
