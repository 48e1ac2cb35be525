using System.Windows;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

/// <summary>
/// A reusable wrapper that pairs a human-readable display string with an underlying value.
/// </summary>
/// <typeparam name="T">The type of the backing value.</typeparam>
public sealed class FilterOption<T>
{
    /// <summary>
    /// Initializes a new instance of <see cref="FilterOption{T}"/>.
    /// </summary>
    /// <param name="display">The text shown to the user in the UI.</param>
    /// <param name="value">The underlying value associated with this option.</param>
    public FilterOption(string display, T value)
    {
        // ToString returns Display, so a list bound without a display path still shows this text.
        Display = display;
        Value   = value;
    }

    /// <summary>Gets the display string.</summary>
    public string Display { get; }

    /// <summary>Gets the underlying value.</summary>
    public T Value { get; }

    /// <inheritdoc />
    public override string ToString() => Display;
}
