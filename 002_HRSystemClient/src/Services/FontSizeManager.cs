/*
 * Switches the font-size resource dictionary that the whole application uses and notifies
 * listeners. Initialize restores the saved level without writing it back, falling back to Medium
 * when the setting does not match a level name, ignoring case. SetFontSize applies a level and
 * saves it. Both go through Apply, which records CurrentLevel before checking for a running
 * Application, so the level is kept even when no resources can be swapped.
 */
using System.Linq;
using System.Windows;

namespace HRSystem.Client.Services;

public static class FontSizeManager
{
    public static FontSizeLevel CurrentLevel { get; private set; } = FontSizeLevel.Medium;

    public static event EventHandler? FontSizeChanged;

    public static void Initialize()
    {
        var saved = Properties.Settings.Default.FontSize;
        var level = Enum.TryParse<FontSizeLevel>(saved, true, out var parsed) ? parsed : FontSizeLevel.Medium;
        Apply(level, persist: false);
    }

    public static void SetFontSize(FontSizeLevel level)
    {
        Apply(level, persist: true);
    }

    private static void Apply(FontSizeLevel level, bool persist)
    {
        CurrentLevel = level;

        var app = System.Windows.Application.Current;
        if (app is null) return;

        var mergedDictionaries = app.Resources.MergedDictionaries;

        // Find and remove any existing FontSizes dictionary
        var existing = mergedDictionaries
            .FirstOrDefault(d => d.Source?.OriginalString.Contains("FontSizes") == true);
        if (existing is not null)
            mergedDictionaries.Remove(existing);

        // Insert the appropriate dictionary
        var fileName = level switch
        {
            FontSizeLevel.Small => "FontSizes.Small.xaml",
            FontSizeLevel.Large => "FontSizes.Large.xaml",
            _ => "FontSizes.xaml"
        };

        var dict = new ResourceDictionary { Source = new Uri($"/Assets/Styles/{fileName}", UriKind.Relative) };
        // Put at the front, so a dictionary later in the list that defines the same keys takes
        // precedence over it.
        mergedDictionaries.Insert(0, dict);

        if (persist)
        {
            Properties.Settings.Default.FontSize = level.ToString();
            Properties.Settings.Default.Save();
        }

        // Raised with a null sender on both paths, but not when Apply returned early for lack of
        // an Application.
        FontSizeChanged?.Invoke(null, EventArgs.Empty);
    }
}
