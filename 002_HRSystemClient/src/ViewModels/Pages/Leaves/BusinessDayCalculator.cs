/*
 * Counts the weekdays (Monday to Friday) between two dates inclusive, ignoring the time of day and
 * accepting the dates in either order.
 */
using System;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

public static class BusinessDayCalculator
{
    public static int CountInclusiveBusinessDays(DateTime start, DateTime end)
    {
        var from = start.Date;
        var to = end.Date;
        if (to < from)
        {
            var swap = to;
            to = from;
            from = swap;
        }

        var count = 0;
        // Friday to the next Monday gives 2, as the weekend days are skipped.
        for (var day = from; day <= to; day = day.AddDays(1))
        {
            var dow = day.DayOfWeek;
            if (dow != DayOfWeek.Saturday && dow != DayOfWeek.Sunday)
                count++;
        }
        return count;
    }
}
