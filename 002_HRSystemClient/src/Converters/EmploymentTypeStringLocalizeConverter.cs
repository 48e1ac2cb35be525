using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace HRSystem.Client.Converters;

/// <summary>
/// Converts API employment type strings ("Full-time", "Part-time", "Contract") to localized display values.
/// Falls back to raw value if resource not found.
/// </summary>
public sealed class EmploymentTypeStringLocalizeConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The match is exact and case-sensitive; "full-time" or a non-string value maps to no key.
        var key = (value as string) switch
        {
            "Full-time" => "EmpType_FullTime",
            "Part-time" => "EmpType_PartTime",
            "Contract" => "EmpType_Contract",
            "Internship" => "EmpType_Internship",
            "Freelance" => "EmpType_Freelance",
            "Remote" => "EmpType_Remote",
            _ => null
        };

        // A key missing from resources, or no running Application, falls back to the raw value.
        // Null becomes an empty string.
        if (key != null &&
            System.Windows.Application.Current?.Resources[key] is string localized)
            return localized;

        return value ?? string.Empty;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
