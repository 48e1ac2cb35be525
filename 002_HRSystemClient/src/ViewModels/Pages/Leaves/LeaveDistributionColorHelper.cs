namespace HRSystem.Client.ViewModels.Pages.Leaves;

public static class LeaveDistributionColorHelper
{
    /// <summary>
    /// Matching is exact and case-sensitive, so short forms like "Annual" also get the neutral
    /// grey.
    /// </summary>
    public static string ColorForLeaveTypeName(string name)
    {
        // Backend returns English leave type names (e.g. "Annual Leave", "Sick Leave")
        return name switch
        {
            "Annual Leave"     => "#074BB6",
            "Sick Leave"       => "#EA580C",
            "Maternity Leave"  => "#16A34A",
            "Personal Leave"   => "#F59E0B",
            _                  => "#94A3B8"
        };
    }
}
