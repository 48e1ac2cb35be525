using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// The latest code and the active code can differ when the latest one is expired, used or locked
/// out.
/// </summary>
public interface IPasswordResetCodeRepository
{
    /// <summary>Returns the latest issued reset code for the user, regardless of state.</summary>
    Task<PasswordResetCode?> GetLatestByUserIdAsync(Guid userId);

    /// <summary>Returns the latest reset code that is not locked out, not expired, and not yet used.</summary>
    Task<PasswordResetCode?> GetActiveByUserIdAsync(Guid userId);

    /// <summary>Counts code-request events for a user over a lookback window (for anti-abuse).</summary>
    Task<int> CountRecentByUserIdAsync(Guid userId, TimeSpan lookback);

    /// <summary>
    /// Returns the stored code.
    /// </summary>
    Task<PasswordResetCode> AddAsync(PasswordResetCode code);
    /// <summary>
    /// Persists changes to an existing code.
    /// </summary>
    Task UpdateAsync(PasswordResetCode code);

    /// <summary>
    /// Marks every still-active code for the user as used so a fresh request invalidates older codes.
    /// </summary>
    Task InvalidateUnusedForUserAsync(Guid userId);
}
