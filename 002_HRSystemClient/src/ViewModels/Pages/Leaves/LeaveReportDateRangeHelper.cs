using System;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

/// <summary>
/// Date range calculations for leave report periods.
/// All calculations are based on today's date.
/// </summary>
public static class LeaveReportDateRangeHelper
{
    /// <summary>Returns (from, to) for the selected period. Any other period yields the current full year.</summary>
    public static (DateOnly? from, DateOnly? to) GetRange(LeaveReportPeriodFilter period)
    {
        // Local date, so every range moves over at local midnight.
        var today = DateOnly.FromDateTime(DateTime.Today);

        // LastMonth goes through AddMonths(-1), so in January it gives December of the previous
        // year.
        var (f, t) = period switch
        {
            LeaveReportPeriodFilter.ThisMonth => (
                new DateOnly(today.Year, today.Month, 1),
                new DateOnly(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month))),

            LeaveReportPeriodFilter.LastMonth => GetMonthRange(today.AddMonths(-1)),

            LeaveReportPeriodFilter.ThisQuarter => GetQuarterRange(today),

            _ => // Full Year
                (new DateOnly(today.Year, 1, 1), new DateOnly(today.Year, 12, 31))
        };

        return (f, t);
    }

    /// <summary>
    /// DaysInMonth sets the last day, so February ends on the 28th or 29th.
    /// </summary>
    private static (DateOnly, DateOnly) GetMonthRange(DateOnly m) =>
        (new DateOnly(m.Year, m.Month, 1),
         new DateOnly(m.Year, m.Month, DateTime.DaysInMonth(m.Year, m.Month)));

    private static (DateOnly, DateOnly) GetQuarterRange(DateOnly today)
    {
        // Example: August (8) gives q = 7 / 3 = 2, so 1 July to 30 September.
        int q = (today.Month - 1) / 3;          // 0, 1, 2, 3
        int startMonth = q * 3 + 1;             // 1, 4, 7, 10
        var from = new DateOnly(today.Year, startMonth, 1);
        int endMonth = startMonth + 2;          // 3, 6, 9, 12
        var to = new DateOnly(today.Year, endMonth, DateTime.DaysInMonth(today.Year, endMonth));
        return (from, to);
    }
}
