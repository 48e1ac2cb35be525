using HRSystem.Domain.Common;

namespace HRSystem.Client.Models
{
    /// <summary>
    /// Bridge between <see cref="JobLevel"/> enum values (used on the wire to the
    /// backend) and the human-readable strings the WPF ComboBoxes show. The
    /// canonical lists live in the Domain (<see cref="JobLevelConstants"/>).
    /// </summary>
    public static class JobLevelList
    {
        /// <summary>All job-level strings, in the canonical enum order. Sourced from
        /// the Domain so the UI dropdown and server validation stay in lockstep.</summary>
        public static IReadOnlyList<string> All => JobLevelConstants.All;

        /// <summary>Senior subset of the job levels.</summary>
        public static IReadOnlyList<string> SeniorLevels => JobLevelConstants.SeniorLevels;

        /// <summary>Manager → ... → senior leadership subset used by Department Head lookups.</summary>
        public static IReadOnlyList<string> ManagerLevels => JobLevelConstants.ManagerLevels;

        /// <summary>The minimum job level a department head must hold.</summary>
        public static string MinimumDepartmentHeadLevel => "Manager";

        /// <summary>Returns the human label for a <see cref="JobLevel"/> value.</summary>
        public static string ToDisplayString(JobLevel level) => level switch
        {
            JobLevel.JuniorLevel => "Junior Level",
            JobLevel.MidLevel01 => "Mid Level 01",
            JobLevel.MidLevel02 => "Mid Level 02",
            JobLevel.SeniorLevel => "Senior Level",
            JobLevel.Lead => "Lead",
            JobLevel.Manager => "Manager",
            JobLevel.Director => "Director",
            JobLevel.VP => "VP",
            JobLevel.CLevel => "C-Level",
            _ => level.ToString(),
        };

        /// <summary>
        /// Parses a display string back to a <see cref="JobLevel"/>. Returns null for
        /// unrecognised input. Robust against surrounding whitespace.
        /// </summary>
        public static JobLevel? FromDisplayString(string? display)
        {
            // Null, empty or whitespace input returns null rather than a level.
            if (string.IsNullOrWhiteSpace(display)) return null;
            var trimmed = display.Trim();
            // A round trip through ToDisplayString works only while its labels match the entries
            // in All.
            for (int i = 0; i < All.Count; i++)
            {
                // Comparison ignores case, so "manager" parses as JobLevel.Manager.
                if (string.Equals(All[i], trimmed, StringComparison.OrdinalIgnoreCase))
                    return (JobLevel)i;
            }
            return null;
        }
    }
}
