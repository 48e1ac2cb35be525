/*
 * Switches the WPF application between a light and a dark resource dictionary; Auto follows the
 * current user's Windows app theme setting in the registry. Initialize applies the saved choice
 * without re-saving it and subscribes to system preference changes, so it needs an existing
 * Application. SetTheme applies a choice and saves it. Each application of a theme swaps the
 * merged dictionary and raises ThemeChanged.
 */
using System.Windows;
using Microsoft.Win32;

namespace HRSystem.Client.Services;

public static class ThemeManager
{
    private const string LightPath = "Assets/Themes/Theme.Light.xaml";
    private const string DarkPath = "Assets/Themes/Theme.Dark.xaml";
    private const string PersonalizeKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize";
    private const string AppsUseLightThemeValue = "AppsUseLightTheme";

    public static event EventHandler? ThemeChanged;

    public static AppTheme CurrentTheme { get; private set; } = AppTheme.Auto;
    public static bool IsDarkEffective { get; private set; }

    public static void Initialize()
    {
        var saved = ParseTheme(Properties.Settings.Default.Theme);
        ApplyTheme(saved, persist: false);
        SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
    }

    public static void SetTheme(AppTheme theme)
    {
        ApplyTheme(theme, persist: true);
    }

    public static void SetTheme(string themeName)
    {
        ApplyTheme(ParseTheme(themeName), persist: true);
    }

    private static void ApplyTheme(AppTheme theme, bool persist)
    {
        CurrentTheme = theme;
        // Light and Dark are fixed, while Auto reads the registry each time it is applied.
        IsDarkEffective = theme switch
        {
            AppTheme.Light => false,
            AppTheme.Dark => true,
            _ => IsSystemDark(),
        };

        const string stem = "Theme.";
        var path = IsDarkEffective ? DarkPath : LightPath;
        var uri = new Uri(path, UriKind.Relative);
        var newDict = new ResourceDictionary { Source = uri };

        var merged = System.Windows.Application.Current.Resources.MergedDictionaries;
        // Finds the previous theme dictionary by a source containing "Theme.", so both theme files
        // must keep that prefix; only the first match is removed before the new one is added.
        var existing = merged.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains(stem));
        if (existing != null)
        {
            merged.Remove(existing);
        }
        merged.Add(newDict);

        if (persist)
        {
            Properties.Settings.Default.Theme = theme.ToString();
            Properties.Settings.Default.Save();
        }

        ThemeChanged?.Invoke(null, EventArgs.Empty);
    }

    private static void OnUserPreferenceChanged(object? sender, UserPreferenceChangedEventArgs e)
    {
        if (e.Category != UserPreferenceCategory.General) return;
        // A fixed Light or Dark choice ignores system changes, and an unchanged dark state skips
        // swapping the dictionary again.
        if (CurrentTheme != AppTheme.Auto) return;

        var isDark = IsSystemDark();
        if (isDark == IsDarkEffective) return;

        // System events may arrive off the UI thread, so the resource swap is run on the
        // application's dispatcher.
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            ApplyTheme(AppTheme.Auto, persist: false);
        });
    }

    private static bool IsSystemDark()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
            var value = key?.GetValue(AppsUseLightThemeValue);
            // An AppsUseLightTheme value of 0 means dark and 1 means light; a missing key, a
            // missing value or a non-integer falls through to light.
            if (value is int i) return i == 0;
        }
        catch
        {
            // Registry unavailable — default to light.
        }
        return false;
    }

    private static AppTheme ParseTheme(string? raw)
    {
        // Matching ignores case, so "dark" gives Dark; null or unknown text falls back to Auto.
        return Enum.TryParse<AppTheme>(raw, ignoreCase: true, out var parsed)
            ? parsed
            : AppTheme.Auto;
    }
}
