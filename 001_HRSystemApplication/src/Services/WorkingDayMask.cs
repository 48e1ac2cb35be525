namespace HRSystem.Application.Services;

/// <summary>
/// Helpers for the 7-bit working-day mask used on WorkShift.WorkingDaysMask.
/// Bit i corresponds to (DayOfWeek)i: Sunday=0 ... Saturday=6.
/// </summary>
public static class WorkingDayMask
{
    public static int FromDays(IEnumerable<DayOfWeek> days)
    {
        var mask = 0;
        // Monday and Friday give 1<<1 | 1<<5 = 34; a repeated day sets the same bit.
        foreach (var day in days) mask |= 1 << (int)day;
        return mask;
    }

    public static HashSet<DayOfWeek> ToHashSet(int mask)
    {
        var days = new HashSet<DayOfWeek>();
        if (mask == 0) return days;
        // Bits above bit 6 are never read back.
        foreach (var day in Enum.GetValues<DayOfWeek>())
            if ((mask & 1 << (int)day) != 0) days.Add(day);
        return days;
    }

    public static bool HasAny(int mask) => mask != 0;
}
