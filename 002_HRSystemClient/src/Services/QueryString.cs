using System.Globalization;

namespace HRSystem.Client.Services;

/// <summary>
/// A filter object as a query string: each public property that has a value, by name, enums as
/// numbers and dates in ISO form, the way the server binds a filter DTO from the query.
/// </summary>
public static class QueryString
{
    public static string Of(object filter) => string.Join("&", filter.GetType().GetProperties()
        .Select(p => (p.Name, Value: p.GetValue(filter)))
        .Where(p => p.Value is not null && p.Value is not string { Length: 0 })
        .Select(p => $"{p.Name}={Uri.EscapeDataString(Format(p.Value!))}"));

    private static string Format(object value) => value switch
    {
        Enum e => Convert.ToInt32(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
        DateOnly d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        DateTime d => d.ToString("O", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty
    };
}
