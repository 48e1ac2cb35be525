namespace HRSystem.Application.Common;

/// <summary>
/// Turns a review score (1 to 5) into the badge shown beside it.
/// </summary>
public static class PerformanceBadgeHelper
{
    public static string GetBadgeLabel(decimal? score) => score switch
    {
        null => "Not Rated",
        >= 4.5m => "Outstanding",
        >= 3.5m => "Exceeds Expectations",
        >= 2.5m => "Meets Expectations",
        >= 1.5m => "Needs Improvement",
        _ => "Unsatisfactory",
    };
}
