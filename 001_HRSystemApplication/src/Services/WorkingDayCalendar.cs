using HRSystem.Domain.Entities;

namespace HRSystem.Application.Services;

/// <summary>
/// Counts working days. A working day is one whose DayOfWeek is among the working days
/// resolved from the business hours AND is not a holiday. Counts both endpoints inclusive.
/// </summary>
public static class WorkingDayCalendar
{
    public static int CountWorkingDays(
        DateOnly start,
        DateOnly end,
        IEnumerable<BusinessHours> businessHours,
        IEnumerable<DateOnly> holidayDates)
    {
        // An end before the start gives 0 rather than an error.
        if (end < start) return 0;

        var allowed = AttendancePeriodCalculator.ResolveWorkingDays(businessHours);
        // An ISet from the caller is used as is; any other sequence is copied once into a hash set
        // for lookups.
        var holidays = holidayDates as ISet<DateOnly> ?? holidayDates.ToHashSet();

        var count = 0;
        // Both ends count: Monday to Friday of one week, all allowed, no holidays, gives 5.
        for (var d = start; d <= end; d = d.AddDays(1))
        {
            if (!allowed.Contains(d.DayOfWeek)) continue;
            if (holidays.Contains(d)) continue;
            count++;
        }
        return count;
    }
}
