using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class BusinessHours : BaseEntity
{
    public Guid CompanyProfileId { get; set; }
    public DayOfWeek DayOfWeek { get; set; }
    public bool IsWorkingDay { get; set; }
    public TimeSpan? StartTime { get; set; }
    public TimeSpan? EndTime { get; set; }
    public TimeSpan? BreakStartTime { get; set; }
    public TimeSpan? BreakEndTime { get; set; }

    /// <summary>Working time of the day less the break; null on a day off or without hours.</summary>
    public TimeSpan? GetWorkingHours()
    {
        if (!IsWorkingDay || !StartTime.HasValue || !EndTime.HasValue)
            return null;

        var hours = EndTime.Value - StartTime.Value;
        if (BreakStartTime.HasValue && BreakEndTime.HasValue)
            hours -= BreakEndTime.Value - BreakStartTime.Value;
        return hours;
    }
}
