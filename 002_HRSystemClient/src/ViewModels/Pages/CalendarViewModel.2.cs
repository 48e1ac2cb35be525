using System;
using System.Collections.Generic;
using System.Linq;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.ViewModels.Pages;

public record EventGroup(DateTime Date, List<EventListDto> Events)
{
    /// <summary>
    /// Exact equality, so Date must be midnight to match.
    /// </summary>
    public string DateLabel => Date == DateTime.Today ? "Today"
                             : Date == DateTime.Today.AddDays(1) ? "Tomorrow"
                             : Date.ToString("dddd, MMMM dd");
}

public record CalendarWeekRow(IReadOnlyList<CalendarDayCell> Days);

public record CalendarEventItem(
    Guid Id,
    string Title,
    string DisplayColor,
    DateTime StartDate,
    bool IsSolid = false)
{
    /// <summary>
    /// Prefixes alpha 22 to a six-digit hex, so "#FF0000" becomes "#22FF0000"; null, three- or
    /// eight-digit values get the fixed fallback.
    /// </summary>
    public string LightColor => (DisplayColor?.TrimStart('#')) is { Length: 6 } h
        ? "#22" + h
        : "#226366F1";
}

public record EventTypeSummary(string TypeName, string Color, int Count);

public record EventCategoryLegend(string Name, string Color)
{
    /// <summary>
    /// Strips non-alphanumerics for the key ("Team Building" → "CalCat_TeamBuilding"), falling back
    /// to Name.
    /// </summary>
    public string DisplayName => Res("CalCat_" + new string(Name.Where(char.IsLetterOrDigit).ToArray()), Name);
    static string Res(string key, string fb)
        => System.Windows.Application.Current?.Resources[key] as string ?? fb;
}


public record CalendarDayCell(
    DateTime Date,
    List<CalendarEventItem> Events,
    bool IsCurrentMonth,
    bool IsToday)
{
    public int DayNumber => Date.Day;
    public bool IsWeekend => Date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
    /// <summary>
    /// Five events show three, overflow two.
    /// </summary>
    public IReadOnlyList<CalendarEventItem> VisibleEvents => Events.Take(3).ToList();
    public int OverflowCount => Math.Max(0, Events.Count - 3);
    public bool HasOverflow => OverflowCount > 0;
    public bool HasEvents => Events.Count > 0;
    public int EventCount => Events.Count;
}
