/*
 * Holds the attendance page size of 20 rows per page.
 */
namespace HRSystem.Client.ViewModels.Pages.Attendance;

public static class AttendanceConstants
{
    public const int DefaultPageSize = 20;
}
