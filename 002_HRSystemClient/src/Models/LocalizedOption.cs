using CommunityToolkit.Mvvm.ComponentModel;

namespace HRSystem.Client.Models;

/// <summary>
/// Option entry bound to a ComboBox/Expander. `Value` is the stable key,
/// `ResourceKey` resolves to a localized string at render time. Call
/// `RefreshDisplay` after every culture swap so bindings repaint.
/// </summary>
public sealed class LocalizedOption : ObservableObject
{
    /// <summary>
    /// Value is the stable key used for comparison and storage. A culture switch changes only
    /// Display, never Value.
    /// </summary>
    public LocalizedOption(object value, string resourceKey)
    {
        Value = value;
        ResourceKey = resourceKey;
    }

    public object Value { get; }
    public string ResourceKey { get; }

    /// <summary>Localized label resolved against `Application.Current.Resources`.</summary>
    public string Display => System.Windows.Application.Current.Resources[ResourceKey] as string ?? ResourceKey;

    /// <summary>Re-evaluate `Display` (call after switching Thread.CurrentUICulture).</summary>
    public void RefreshDisplay() => OnPropertyChanged(nameof(Display));

    /// <summary>
    /// Returns the localized label, so a control that renders the item without a display path shows
    /// text instead of the type name.
    /// </summary>
    public override string ToString() => Display;
}
