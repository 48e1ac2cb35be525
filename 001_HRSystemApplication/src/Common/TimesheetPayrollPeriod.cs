namespace HRSystem.Application.Common;

/// <summary>
/// Payroll timesheet periods must stay within one calendar month (month-first flow).
/// Cross-month or multi-month ranges are blocked until the workflow is explicitly redesigned.
/// </summary>
public static class TimesheetPayrollPeriod
{
    public static bool IsSingleCalendarMonth(DateOnly periodStart, DateOnly periodEnd)
    {
        // Only year and month are compared, so a reversed range inside one month passes this
        // check.
        return periodStart.Year == periodEnd.Year && periodStart.Month == periodEnd.Month;
    }

    public static string? GetValidationError(DateOnly periodStart, DateOnly periodEnd)
    {
        // Order is checked first, so a reversed range gets this message rather than the month one.
        // Equal start and end is allowed.
        if (periodStart > periodEnd)
        {
            return "Period start must be before or equal to period end.";
        }

        if (!IsSingleCalendarMonth(periodStart, periodEnd))
        {
            return "Timesheet period must fall within a single calendar month. Split the range or adjust dates.";
        }

        // Null means the range is valid.
        return null;
    }
}
