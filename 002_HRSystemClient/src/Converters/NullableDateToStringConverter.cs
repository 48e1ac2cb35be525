/*
 * Convert parses a string with invariant culture into a DateTime and returns null for blank or
 * unparsable text. ConvertBack formats a DateTime as abbreviated month, two-digit day and
 * four-digit year with invariant names, and returns an empty string for anything else.
 */
using System.Globalization;
using System.Windows.Data;

namespace HRSystem.Client.Converters;

/// <summary>
/// Converts between nullable DateTime and display string "MMM dd, yyyy".
/// </summary>
public class NullableDateToStringConverter : IValueConverter
{
    private const string DisplayFormat = "MMM dd, yyyy";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string str && !string.IsNullOrWhiteSpace(str) &&
            DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            return date;
        return null!;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is DateTime date)
            return date.ToString(DisplayFormat, CultureInfo.InvariantCulture);
        return string.Empty;
    }
}
