using HRSystem.Domain.Entities;

namespace HRSystem.Application.Common;

/// <summary>
/// HR rule: any employee who is a department head OR supervises other
/// employees must hold an organizational job level of at least Manager.
/// </summary>
public static class DepartmentHeadJobLevelPolicy
{
    /// <summary>
    /// Upgrades an employee's job level to at least Manager when needed.
    /// Returns true when the level was changed.
    /// </summary>
    public static bool TryEnsureMinimumLevel(Employee head)
    {
        ArgumentNullException.ThrowIfNull(head);

        var minimum = JobLevelHelper.EnsureAtLeast(head.JobLevel, "Manager");
        // Trimmed, case-insensitive match means a level differing only in spacing or casing is
        // left as stored and reports no change.
        if (string.Equals(head.JobLevel?.Trim(), minimum, StringComparison.OrdinalIgnoreCase))
            return false;

        head.JobLevel = minimum;
        return true;
    }
}
