namespace HRSystem.Client.ViewModels;

/// <summary>
/// Represents a holiday with its date and full name.
/// MonthAbbr and DayNumber are derived from Date for calendar block display.
/// </summary>
public class HolidayItem
{
    public DateTime Date { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Type { get; init; } = "Annual Public Holiday";
    /// <summary>
    /// The abbreviation follows the current culture, e.g. 25 December gives "DEC" in English.
    /// </summary>
    public string MonthAbbr => Date.ToString("MMM").ToUpper();
    /// <summary>
    /// There is no leading zero, e.g. 5 March gives "5".
    /// </summary>
    public string DayNumber => Date.Day.ToString();
}
