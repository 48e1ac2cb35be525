/*
 * Builds per-date lookup tables over an inclusive date range for period attendance reports, asking
 * the effective shift resolver once for each day, and groups attendance logs into per-day punch
 * data. BuildPunchesByDate reads each day's break duration from a bounds map like the one
 * BuildShiftBoundsMapAsync returns, so that map must cover the log dates for breaks to apply.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Services
{
    /// <summary>
    /// Per-day bounds/working-days maps and punch aggregation for period reports.
    /// </summary>
    public static class AttendancePeriodBuildHelper
    {
        public static async Task<Dictionary<DateOnly, ShiftScheduleBounds>> BuildShiftBoundsMapAsync(
            IEffectiveShiftResolver resolver,
            Guid           employeeId,
            DateOnly       from,
            DateOnly       to,
            IReadOnlyList<BusinessHours> businessHours)
        {
            var map = new Dictionary<DateOnly, ShiftScheduleBounds>();

            // Both ends are inclusive, so a three-day range gives three keys, and a from later
            // than to gives an empty map.
            for (var d = from; d <= to; d = d.AddDays(1))
            {
                var (_, bounds) = await resolver.ResolveForAttendanceDateAsync(employeeId, d);
                map[d] = bounds;
            }

            return map;
        }

        /// <summary>Only days whose effective set differs from the default working-day set.</summary>
        public static async Task<Dictionary<DateOnly, HashSet<DayOfWeek>>> BuildWorkingDaysMapAsync(
            IEffectiveShiftResolver resolver,
            Guid           employeeId,
            DateOnly       from,
            DateOnly       to,
            IReadOnlyList<BusinessHours> businessHours)
        {
            var defaultDays = AttendancePeriodCalculator.ResolveWorkingDays(businessHours);
            var map = new Dictionary<DateOnly, HashSet<DayOfWeek>>();

            for (var d = from; d <= to; d = d.AddDays(1))
            {
                var set = await resolver.GetWorkingDaysForDateAsync(employeeId, d);
                // Days that match the default set are left out, so a missing key stands for the
                // default working days.
                if (!set.SetEquals(defaultDays))
                    map[d] = set;
            }

            return map;
        }

        public static Dictionary<DateOnly, AttendancePeriodCalculator.DayPunchData> BuildPunchesByDate(
            IEnumerable<AttendanceLog> logs,
            IReadOnlyDictionary<DateOnly, ShiftScheduleBounds> boundsByDate)
        {
            return logs
                .GroupBy(l => l.Date)
                .ToDictionary(
                    g => g.Key,
                    g =>
                    {
                        boundsByDate.TryGetValue(g.Key, out var b);
                        // A date absent from the map, a null break, or a break of zero or fewer
                        // minutes all pass null, so only a positive break reaches BuildPunchData.
                        var breakDur = b?.BreakDuration is { TotalMinutes: > 0 } bd ? bd : (TimeSpan?)null;
                        return AttendancePeriodCalculator.BuildPunchData(g.ToList(), breakDur);
                    });
        }

        public static async Task<ShiftScheduleBounds> ResolveBoundsForLogDateAsync(
            IEffectiveShiftResolver resolver,
            Guid    employeeId,
            DateOnly logDate)
        {
            // Only the bounds half of the resolver's tuple is kept.
            var (_, bounds) = await resolver.ResolveForAttendanceDateAsync(employeeId, logDate);
            return bounds;
        }
    }
}
