/*
 * Immutable records that hold attendance data for the page view models: summary stat cards, log
 * rows in two shapes, and per-day bar entries. Both log row types keep the raw Status string and
 * show text from AttendanceUiFormatter.LocalizeStatus.
 */
using System;
using HRSystem.Client.ViewModels.Pages.Attendance;

namespace HRSystem.Client.ViewModels.Pages
{
    public record AttendanceStatCard(string Title, string Value, string Change, bool IsPositive, string IconPath, string IconBg, string IconColor);
    public record AttendanceLogItem(Guid EmployeeGuid, string Name, string Role, string Initials, string Date, string CheckIn, string CheckOut, string Status)
    {
        public string StatusDisplay => AttendanceUiFormatter.LocalizeStatus(Status);
    }
    public record AttendanceBarEntry(string Day, double PresentRatio)
    {
        /// <summary>
        /// Scales the ratio to a 90-unit bar, so 0.5 gives 45; the ratio is not clamped, so 1.2
        /// gives 108.
        /// </summary>
        public double BarHeight => PresentRatio * 90;
    }
    public record AttendanceLogsEntry(
        Guid Id,
        Guid EmployeeGuid, 
        string Name, 
        string EmployeeId, 
        string Initials, 
        string Date, 
        string CheckIn, 
        string CheckOut, 
        string TotalHours, 
        string Status)
    {
        /// <summary>
        /// Case-sensitive comparison against the raw Status, not the localized StatusDisplay.
        /// </summary>
        public bool IsTotalHoursLate => Status == "Late";
        public string StatusDisplay => AttendanceUiFormatter.LocalizeStatus(Status);
    }
}
