using System.Text.RegularExpressions;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Common;

/// <summary>
/// The recruitment keys and labels the client shows and filters by. Filters read "All" or blank as
/// no filter, and a value they do not know as matching nothing.
/// </summary>
public static class RecruitmentLabels
{
    public static string Stage(RecruitmentApplicationStage stage) => stage switch
    {
        RecruitmentApplicationStage.Technical => "Technical Interview",
        RecruitmentApplicationStage.HrInterview => "HR Interview",
        _ => stage.ToString()
    };

    public static string InterviewType(RecruitmentInterviewType type) =>
        type == RecruitmentInterviewType.OnSite ? "On-site" : type.ToString();

    public static string Onboarding(RecruitmentOnboardingStatus? status) => status switch
    {
        RecruitmentOnboardingStatus.InProgress => "Sent to HR",
        RecruitmentOnboardingStatus.Completed => "Converted",
        _ => "Pending"
    };

    /// <summary>A stage by key or label ("HrInterview" or "HR Interview"), in any case.</summary>
    public static RecruitmentApplicationStage? ParseStage(string? value) =>
        Enum.GetValues<RecruitmentApplicationStage>().Cast<RecruitmentApplicationStage?>().FirstOrDefault(s =>
            string.Equals(value?.Trim(), s.ToString(), StringComparison.OrdinalIgnoreCase)
            || string.Equals(value?.Trim(), Stage(s!.Value), StringComparison.OrdinalIgnoreCase));

    public static bool IsAll(string? value) =>
        string.IsNullOrWhiteSpace(value) || value.Trim().Equals("All", StringComparison.OrdinalIgnoreCase);

    /// <summary>"Interview" names both interview stages.</summary>
    public static RecruitmentApplicationStage[]? StageFilter(string? value) =>
        IsAll(value) ? null
        : value!.Trim().Equals("Interview", StringComparison.OrdinalIgnoreCase)
            ? [RecruitmentApplicationStage.Technical, RecruitmentApplicationStage.HrInterview]
        : ParseStage(value) is { } stage ? [stage] : [];

    public static TEnum[]? EnumFilter<TEnum>(string? value) where TEnum : struct, Enum =>
        IsAll(value) ? null
        : Enum.TryParse<TEnum>(value!.Replace("-", "").Trim(), true, out var parsed) && Enum.IsDefined(parsed) ? [parsed] : [];

    /// <summary>The start of "Last N Days" (UTC, from midnight N days ago), or null for any other value.</summary>
    public static DateTime? DateRangeStart(string? value)
    {
        var match = Regex.Match(value ?? "", @"^\s*last\s+(\d{1,4})\s+days?\s*$", RegexOptions.IgnoreCase);
        return match.Success ? DateTime.UtcNow.Date.AddDays(-int.Parse(match.Groups[1].Value)) : null;
    }

    /// <summary>"Ana Maria Cruz" gives "AC", "Li" gives "LI".</summary>
    public static string Initials(string name)
    {
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
            return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
        return name.Length > 0 ? name[..Math.Min(2, name.Length)].ToUpperInvariant() : "?";
    }
}
