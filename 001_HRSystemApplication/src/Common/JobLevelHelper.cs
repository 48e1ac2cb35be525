/*
 * Ranks job levels by their position in JobLevelConstants.All, where a later entry outranks an
 * earlier one. Manager comparisons and minimum-level enforcement are built on that rank, and -1
 * stands for a blank or unknown level.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Application.Common;

/// <summary>
/// Compares job-level rank using <see cref="JobLevelConstants.All"/> (JunA … Manager).
/// </summary>
public static class JobLevelHelper
{
    /// <summary>
    /// Matching trims the input and ignores case; blank or unlisted input yields -1.
    /// </summary>
    public static int GetRank(string? jobLevel)
    {
        if (string.IsNullOrWhiteSpace(jobLevel))
            return -1;

        var normalized = jobLevel.Trim();
        for (var i = 0; i < JobLevelConstants.All.Count; i++)
        {
            if (string.Equals(JobLevelConstants.All[i], normalized, StringComparison.OrdinalIgnoreCase))
                return i;
        }

        return -1;
    }

    /// <summary>True when <paramref name="managerLevel"/> rank is greater than or equal to <paramref name="employeeLevel"/> rank.</summary>
    public static bool IsManagerLevelAtOrAbove(string? managerLevel, string? employeeLevel)
    {
        var managerRank = GetRank(managerLevel);
        var employeeRank = GetRank(employeeLevel);
        // An unknown manager level never qualifies, while an unknown employee level is outranked
        // by any known manager level.
        if (managerRank < 0)
            return false;
        if (employeeRank < 0)
            return true;

        return managerRank >= employeeRank;
    }

    public static string? EnsureAtLeast(string? currentLevel, string minimumLevel)
    {
        if (string.IsNullOrWhiteSpace(minimumLevel))
            throw new ArgumentException("Minimum job level is required.", nameof(minimumLevel));

        var normalizedMinimum = minimumLevel.Trim();
        var currentRank = GetRank(currentLevel);
        var minimumRank = GetRank(normalizedMinimum);
        if (minimumRank < 0)
            throw new ArgumentException($"Unknown job level '{minimumLevel}'.", nameof(minimumLevel));

        // The level is raised to the minimum only when it is below it; an unknown current level
        // ranks -1, so it is always raised.
        if (currentRank < minimumRank)
            return normalizedMinimum;

        // Reaching here means the current rank is at least the minimum rank, which is
        // non-negative, so the current level is known and not null.
        return currentLevel!.Trim();
    }
}
