/*
 * A shift with start and end times of day, a break, grace minutes, an optional overtime threshold,
 * a WorkingDaysMask, an optional rotation pattern and the employees on it. ExpectedWorkHours
 * derives the net length from the times and the break.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class WorkShift : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public TimeSpan BreakDuration { get; set; }
    public int GracePeriodMinutes { get; set; }
    public decimal? OvertimeThresholdHours { get; set; }
    public int WorkingDaysMask { get; set; }
    public ShiftRotationPattern? RotationPattern { get; set; }
    public bool IsActive { get; set; } = true;
    public ICollection<Employee> Employees { get; set; } = new List<Employee>();

    /// <summary>Shift length less the break; a shift that ends before it starts runs past midnight.</summary>
    public decimal ExpectedWorkHours
    {
        get
        {
            // Example: 09:00 to 17:30 with a 30-minute break gives 8.00. Example: 22:00 to 06:00
            // gives −16 h, wrapped to 8 h, then minus a 1-hour break gives 7.00.
            var length = EndTime - StartTime;
            // Equal start and end times give zero length, not a full day, so the result is the
            // break as a negative number.
            if (length < TimeSpan.Zero)
                length += TimeSpan.FromDays(1);
            return Math.Round((decimal)(length - BreakDuration).TotalHours, 2);
        }
    }
}
