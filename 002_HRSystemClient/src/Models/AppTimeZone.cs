using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace HRSystem.Client.Models;

public sealed record AppTimeZone(string Id, string DisplayName, TimeSpan BaseUtcOffset)
{
    /// <summary>
    /// Label shown in the picker — UTC offset prefix plus a friendly name.
    /// </summary>
    public string DisplayLabel => $"(UTC{FormatOffset(BaseUtcOffset)}) {DisplayName}";

    /// <summary>
    /// Built once when the type is first used. Zone changes made later on the machine are not
    /// picked up.
    /// </summary>
    public static IReadOnlyList<AppTimeZone> All { get; } = Build();

    private static IReadOnlyList<AppTimeZone> Build()
    {
        try
        {
            // Sorted by offset, then by name in the current culture, so zones sharing an offset
            // sit together in the picker.
            return TimeZoneInfo.GetSystemTimeZones()
                .Select(tz => new AppTimeZone(tz.Id, CleanDisplayName(tz), tz.BaseUtcOffset))
                .OrderBy(tz => tz.BaseUtcOffset)
                .ThenBy(tz => tz.DisplayName, StringComparer.CurrentCulture)
                .ToList();
        }
        catch
        {
            // Fall back to the local zone so the picker is never empty and the
            // form remains usable.
            var local = TimeZoneInfo.Local;
            return new[] { new AppTimeZone(local.Id, CleanDisplayName(local), local.BaseUtcOffset) };
        }
    }

    /// <summary>
    /// Windows' display names look like "(UTC+02:00) Cairo" — we strip the leading
    /// UTC prefix because <see cref="DisplayLabel"/> adds it back in a normalized form.
    /// </summary>
    private static string CleanDisplayName(TimeZoneInfo tz)
    {
        var name = tz.DisplayName;
        if (string.IsNullOrWhiteSpace(name))
            return tz.Id;

        var closeParen = name.IndexOf(')');
        // Only strips the prefix when text follows ')'. A bare "(UTC)" keeps the whole name rather
        // than becoming empty.
        if (name.StartsWith("(UTC", StringComparison.OrdinalIgnoreCase) && closeParen > 0 && closeParen < name.Length - 1)
            return name[(closeParen + 1)..].Trim();
        return name;
    }

    private static string FormatOffset(TimeSpan offset)
    {
        // Zero gets "+". Hours and minutes come from the absolute value, e.g. -3:30 gives "-03:30"
        // and 5:45 gives "+05:45".
        var sign = offset < TimeSpan.Zero ? "-" : "+";
        var abs = offset.Duration();
        return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}:{2:00}", sign, abs.Hours, abs.Minutes);
    }
}
