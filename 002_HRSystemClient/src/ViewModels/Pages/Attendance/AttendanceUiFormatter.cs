/*
 * Turns attendance values into display text: name initials, 12-hour times, culture-formatted
 * dates, hour-and-minute durations and localized status labels. Status labels come from
 * application resource strings, falling back to the key itself when none is found.
 */
using System;
using System.Globalization;
using System.Windows;

namespace HRSystem.Client.ViewModels.Pages.Attendance;

public static class AttendanceUiFormatter
{
    public static string GetInitials(string name)
    {
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        
        // With fewer than two words, the name's first two characters are used ("alice" gives
        // "AL"); otherwise the first letters of the first and last words are used ("Mary Ann Lee"
        // gives "ML").
        return parts.Length < 2
            ? name.Length < 2 ? name.ToUpperInvariant() : name.Substring(0, 2).ToUpperInvariant()
            : $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
    }

    /// <summary>
    /// A missing time shows a dash; otherwise the span is added to midnight, so 13:05 prints as
    /// "01:05 PM".
    /// </summary>
    public static string FormatTime(TimeSpan? time) =>
        !time.HasValue ? "—" : DateTime.Today.Add(time.Value).ToString("hh:mm tt", CultureInfo.InvariantCulture);

    public static string FormatDate(DateOnly date) =>
        date.ToString("d", CultureInfo.CurrentCulture);

    public static string FormatHours(double? hours)
    {
        if (!hours.HasValue || hours.Value == 0) return "—";
        
        var h = (int)hours.Value;
        // Minutes are truncated, and the subtraction is done in decimal: 8.1 gives 0.1 × 60 = 6,
        // shown as "8h 06m", where double arithmetic would truncate 5.999... to 5.
        var m = (int)(((decimal)hours.Value - h) * 60);
        return $"{h}h {m:D2}m";
    }

    /// <summary>
    /// Unrecognized statuses are returned unchanged.
    /// </summary>
    public static string LocalizeStatus(string status) =>
        status switch
        {
            "Present" or "On Time"      => Res("Att_StatusPresent"),
            
            "Late In" or "Late"         => Res("Att_StatusLate"),
            
            "Early Departure" or "EarlyDeparture" 
                                        => Res("Att_StatusEarlyDeparture"),

            "Work From Home" or "WorkFromHome" 
                                        => Res("Att_StatusWorkFromHome"),

            "HalfDay" or "Half Day"     => Res("Att_StatusHalfDay"),
            
            "Absent"                    => Res("Att_StatusAbsent"),
            
            "OnLeave" or "On Leave"     => Res("Att_StatusOnLeave"),
            
            "Weekend"                   => Res("Att_StatusWeekend"),
            
            "Holiday"                   => Res("Att_StatusHoliday"),
            
            "Pending"                   => Res("Att_StatusPending"),
            
            "Not Employed" 
                or "NotEmployed"        => Res("Att_StatusNotEmployed"),

            "Future"                    => Res("Att_StatusFuture"),
            
            _                           => status
        };

    private static string Res(string key) =>
        System.Windows.Application.Current?.Resources[key] as string ?? key;
}
