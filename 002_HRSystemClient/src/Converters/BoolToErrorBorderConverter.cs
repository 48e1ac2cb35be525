/*
 * Maps a boolean error flag to a border brush, preferring the application's ErrorColor and
 * GrayE2E8F0 resources. It falls back to fixed brushes when there is no application, the key is
 * absent, or the resource is not a Brush.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace HRSystem.Client.Converters;

/// <summary>
/// Converts HasError bool to border color: red (#E53E3E) when error, gray (#E2E8F0) otherwise.
/// </summary>
public class BoolToErrorBorderConverter : IValueConverter
{
    private static readonly Brush FallbackError = new SolidColorBrush(Color.FromRgb(0xE5, 0x3E, 0x3E));
    private static readonly Brush FallbackNormal = new SolidColorBrush(Color.FromRgb(0xE2, 0xE8, 0xF0));

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var resources = System.Windows.Application.Current?.Resources;
        // Only a boxed true counts as an error; null or non-bool values get the normal brush.
        if (value is bool hasError && hasError)
            return resources?["ErrorColor"] as Brush ?? FallbackError;
        return resources?["GrayE2E8F0"] as Brush ?? FallbackNormal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
