using System;
using System.Collections.Generic;
using System.Linq;

namespace HRSystem.Client.ViewModels.Pages
{
    /// <summary>
    /// Card model for the candidate pipeline list on the Pipeline page.
    /// </summary>
    public record PipelineCandidateCard
    {
        public Guid    Id               { get; init; }
        public required string Name     { get; init; }
        public required string Job      { get; init; }
        public required double Rating   { get; init; }
        public required string Initials { get; init; }
        public required string AvatarColor { get; init; }
        public required string CurrentStage { get; init; }
        public string  CurrentStageKey { get; init; } = string.Empty;
        public string  Email           { get; init; } = "";
        // Pre-computed star counts — avoids WPF runtime calls like Math.Floor in bindings
        public int FullStars  => (int)Math.Floor(Rating);
        public int EmptyStars => 5 - FullStars;
        public required string TimeAgo  { get; init; }
        public string? StatusTag        { get; init; }
        public string StatusTagBg       { get; init; } = "#F1F5F9";
        public string StatusTagFg       { get; init; } = "#64748B";

        // Convenience props so XAML doesn't need converters
        public bool                  HasStatusTag      => !string.IsNullOrEmpty(StatusTag);
        /// <summary>
        /// Sequences rather than counts, so an ItemsControl can draw one star per element.
        /// </summary>
        public IEnumerable<int>      FullStarItems     => Enumerable.Range(0, (int)Math.Floor(Rating));
        /// <summary>
        /// Rating must stay within 0–5, because a negative count makes Enumerable.Range throw. E.g.
        /// 3.7 gives 3 full and 2 empty stars; fractions are dropped, not shown as half stars.
        /// </summary>
        public IEnumerable<int>      EmptyStarItems    => Enumerable.Range(0, 5 - (int)Math.Floor(Rating));
    }
    /// <summary>
    /// Avatar mini-item used for the interviewer strip on an interview card.
    /// </summary>
    public record InterviewAvatarItem(string Initials, string Color, string Name);
    /// <summary>
    /// Display model for a single interview card on the Interviews page.
    /// </summary>
    public record InterviewRecord
    {
        public Guid    Id              { get; init; }
        public required string CandidateName    { get; init; }
        public required string CandidateInitials { get; init; }
        public required string CandidateAvatarColor { get; init; }
        public required string Job              { get; init; }
        public required DateTime Date           { get; init; }
        public required string Time             { get; init; }
        /// <summary>Online | On-site</summary>
        public required string Type             { get; init; }
        public required IReadOnlyList<InterviewAvatarItem> Interviewers { get; init; }
        /// <summary>Scheduled | Completed | Cancelled</summary>
        public required string Status           { get; init; }

        // ---------- computed display helpers ----------
        public string DateDisplay =>
            Date.ToString("MMM dd, yyyy");
        /// <summary>
        /// Three or more names collapse to the first plus a count, e.g. "Ann Lee +2".
        /// </summary>
        public string InterviewerLabel => Interviewers.Count switch
        {
            0 => "—",
            1 => Interviewers[0].Name,
            2 => $"{Interviewers[0].Name}, {Interviewers[1].Name}",
            _ => $"{Interviewers[0].Name} +{Interviewers.Count - 1}"
        };
        public bool IsOnlineType  => Type.Equals("Online",  StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Any Type other than "Online", including empty or misspelt values, shows as on-site.
        /// </summary>
        public bool IsOnSiteType  => !IsOnlineType;
        public bool IsScheduled   => Status.Equals("Scheduled",  StringComparison.OrdinalIgnoreCase);
        public bool IsCompleted   => Status.Equals("Completed",  StringComparison.OrdinalIgnoreCase);
        public bool IsCancelled   => Status.Equals("Cancelled",  StringComparison.OrdinalIgnoreCase);
        // ---------- helpers ----------
        private static readonly string[] AvatarPalette =
            ["#22C55E", "#3B82F6", "#F59E0B", "#8B5CF6", "#EC4899", "#14B8A6"];

        public static InterviewAvatarItem MakeAvatar(string displayName, int index)
        {
            // Two or more words → first letters of first and last word; fewer → first two letters
            var parts = displayName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // E.g. "mary jane smith" gives "MS", "ann" gives "AN", "a" gives "A" and "" gives "?".
            var ini   = parts.Length >= 2
                ? $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant()
                : displayName.Length > 0
                    ? displayName[..Math.Min(2, displayName.Length)].ToUpperInvariant()
                    : "?";

            // Index must be non-negative, since a negative remainder would fall outside the
            // palette. Colours repeat every six: index 7 gives 7 % 6 = 1, "#3B82F6".
            var color = AvatarPalette[index % AvatarPalette.Length];
            return new InterviewAvatarItem(ini, color, displayName);
        }    }
}
