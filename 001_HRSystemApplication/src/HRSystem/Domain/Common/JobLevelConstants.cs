namespace HRSystem.Domain.Common;

/// <summary>
/// Job levels from lowest to highest; a level's rank is its index in <see cref="All"/>.
/// </summary>
public static class JobLevelConstants
{
    public static IReadOnlyList<string> All { get; } = new[]
    {
        "Junior Level", "Mid Level 01", "Mid Level 02", "Senior Level", "Lead",
        "Manager", "Director", "VP", "C-Level"
    };

    /// <summary>Senior Level and above.</summary>
    public static IReadOnlyList<string> SeniorLevels { get; } = All.Skip(3).ToArray();

    /// <summary>Manager and above.</summary>
    public static IReadOnlyList<string> ManagerLevels { get; } = All.Skip(5).ToArray();
}
