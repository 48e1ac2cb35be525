using System.Globalization;
using System.Windows.Data;

namespace HRSystem.Client.Converters;

/// <summary>
/// Converts enum value to bool for RadioButton binding.
/// ConverterParameter: enum value name as string (e.g. "Absent", "Present").
/// </summary>
public sealed class EnumToBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value == null || parameter == null) return false;
        // Compares text case-sensitively, so the parameter must spell the member exactly as
        // ToString does.
        return value.ToString() == parameter.ToString();
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is true && parameter != null)
            return Enum.Parse(targetType, parameter.ToString()!, true);
        // Unchecking writes nothing back, so only the selected radio button sets the value.
        return Binding.DoNothing;
    }
}
