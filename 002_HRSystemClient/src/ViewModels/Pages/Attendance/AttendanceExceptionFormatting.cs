/*
 * Turns an attendance exception into display text and hex colours. FormatDetails chooses the
 * labels and values for two detail rows by exception type, using AttendanceUiFormatter for times
 * and AttendanceStrings for labels. GetColors maps the type alone to a main and sub colour pair.
 * Neither method holds state, so they can be called in any order.
 */
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.Attendance;

/// <summary>طبقة تنسيق مشتركة لعرض الاستثناءات</summary>
public static class AttendanceExceptionFormatting
{
    /// <summary>
    /// Gives the label and value for each of two detail rows, a hex colour for the second value, and
    /// whether one side is absent. Only the two missing-punch cases set IsMissing.
    /// </summary>
    public static (string Detail1Label, string Detail1Value, string Detail2Label, string Detail2Value, string Detail2ValueColor, bool IsMissing) 
        FormatDetails(AttendanceExceptionListDto ex)
    {
        // Any type without its own case falls to the default branch instead of throwing.
        switch (ex.ExceptionType)
        {
            case AttendanceExceptionType.MissingCheckOut:
                return (AttendanceStrings.InLabel, AttendanceUiFormatter.FormatTime(ex.LogCheckInTime),
                        AttendanceStrings.OutLabel, AttendanceStrings.NoEntry,
                        "#EF4444", true);
                        
            case AttendanceExceptionType.MissingCheckIn:
                return (AttendanceStrings.InLabel, AttendanceStrings.NoEntry,
                        AttendanceStrings.OutLabel, AttendanceUiFormatter.FormatTime(ex.LogCheckOutTime),
                        "#EF4444", true);
                        
            // Each value joins one log's in and out times with a dash, so the two logs sit side by
            // side as "in - out".
            case AttendanceExceptionType.MultiLogMismatch:
                return (AttendanceStrings.LogALabel, $"{AttendanceUiFormatter.FormatTime(ex.LogCheckInTime)} - {AttendanceUiFormatter.FormatTime(ex.LogCheckOutTime)}",
                        AttendanceStrings.LogBLabel, $"{AttendanceUiFormatter.FormatTime(ex.SecondLogCheckInTime)} - {AttendanceUiFormatter.FormatTime(ex.SecondLogCheckOutTime)}",
                        "#EF4444", false);
                        
            // Only check-in times are compared here, and a null source prints as "?" so the
            // brackets never show empty.
            case AttendanceExceptionType.DuplicateLogs:
                return (AttendanceStrings.Log1Label, $"{AttendanceUiFormatter.FormatTime(ex.LogCheckInTime)} ({ex.LogSource ?? "?"})",
                        AttendanceStrings.Log2Label, $"{AttendanceUiFormatter.FormatTime(ex.SecondLogCheckInTime)} ({ex.SecondLogSource ?? "?"})",
                        "#334155", false);
                        
            // The labels are empty and both values show a dash, with IsMissing false.
            default:
                return (string.Empty, "—", string.Empty, "—", "#334155", false);
        }
    }

    /// <summary>
    /// Both missing-punch types share one pair, the two log-comparison types use one colour for
    /// both roles, and any other type gets the fallback pair.
    /// </summary>
    public static (string Main, string Sub) GetColors(AttendanceExceptionType type)
    {
        return type switch
        {
            AttendanceExceptionType.MissingCheckOut or AttendanceExceptionType.MissingCheckIn => ("#F97316", "#EA580C"),
            AttendanceExceptionType.MultiLogMismatch => ("#DC2626", "#DC2626"),
            AttendanceExceptionType.DuplicateLogs => ("#334155", "#334155"),
            _ => ("#94A3B8", "#64748B")
        };
    }
}
