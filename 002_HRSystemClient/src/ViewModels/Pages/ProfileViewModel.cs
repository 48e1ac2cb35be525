/*
 * Immutable records that carry display data for profile and hiring views; they store raw values
 * and derive their shown text or flags from them on each read.
 */
namespace HRSystem.Client.ViewModels.Pages;

public record UpcomingInterviewItem(
    string Name, string Role, string Time, string AvatarColor, string Initials);

public record JobOpeningRecord
{
    public Guid   Id           { get; init; }
    public required string Title      { get; init; }
    public required string Department { get; init; }
    public required string Position   { get; init; }
    public required string Location   { get; init; }
    public required int    Vacancies  { get; init; }
    public required int    Applicants { get; init; }
    public required string Status     { get; init; }
    public required int    DaysOpen   { get; init; }
    public required DateTime PostedDate { get; init; }
    /// <summary>
    /// Any DaysOpen of 1 or less reads "Posted today"; DaysOpen 3 gives "Posted 3 days ago".
    /// </summary>
    public string PostedAgo => DaysOpen > 1 ? $"Posted {DaysOpen} days ago" : "Posted today";
    /// <summary>
    /// Exact, case-sensitive match, so "open" is not open.
    /// </summary>
    public bool   IsOpen    => Status == "Open";
}

public record NewExpEntry(string Title, string Company, string Period)
{
    /// <summary>
    /// A null or empty Period drops the separator and the period.
    /// </summary>
    public string Display => string.IsNullOrEmpty(Period) ? $"{Title} @ {Company}" : $"{Title} @ {Company}  ·  {Period}";
}

public record ExperienceEntry(string Title, string Company, string Location, string Period,
                              List<string> Bullets)
{
    public string Description => string.Join(" ", Bullets);
    /// <summary>
    /// Case-insensitive substring search, so "2021 - present" counts as current.
    /// </summary>
    public bool   IsCurrent   => Period.Contains("Present", StringComparison.OrdinalIgnoreCase);
}
