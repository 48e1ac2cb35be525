/*
 * Turns an EmploymentStatus or EmploymentType value into its display text by delegating to
 * EmploymentDisplay, and gives an empty string for null or any other type; the binding is one-way
 * only, as ConvertBack throws.
 */
using System.Globalization;
using System.Windows.Data;
using HRSystem.Client.ViewModels.Pages.EmployeeProfile;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Converters;

/// <summary>
/// Converts EmploymentStatus/EmploymentType enum values to localized display strings.
/// </summary>
public sealed class EmploymentEnumDisplayConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            EmploymentStatus st => EmploymentDisplay.ToDisplayString(st),
            EmploymentType t => EmploymentDisplay.ToDisplayString(t),
            _ => string.Empty,
        };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
