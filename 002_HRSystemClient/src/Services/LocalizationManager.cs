/*
 * Switches the WPF application's language by swapping the merged Lang.*.xaml resource dictionary,
 * updating .NET culture settings, saving the choice to user settings and then raising
 * LanguageChanged. CurrentCulture starts as en-US and only SetLanguage changes it, so listeners
 * should read it after the event fires. AddWeakLanguageChangedHandler lets listeners subscribe
 * without the static event keeping them alive.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using HRSystem.Client.Properties;

namespace HRSystem.Client.Services;

public static class LocalizationManager
{
    private const string LangPathFormat = "Resources/Languages/Lang.{0}.xaml";

    public static string CurrentCulture { get; private set; } = "en-US";

    public static event EventHandler? LanguageChanged;

    /// <summary>
    /// Calls onChanged with owner on each language change without keeping owner alive; once owner
    /// is collected, the next change removes the handler.
    /// </summary>
    public static void AddWeakLanguageChangedHandler<T>(T owner, Action<T> onChanged) where T : class
    {
        var weakOwner = new WeakReference<T>(owner);
        // Declared as null first so the lambda can refer to itself when it unsubscribes.
        EventHandler? handler = null;
        handler = (_, _) =>
        {
            if (weakOwner.TryGetTarget(out var target)) onChanged(target);
            else LanguageChanged -= handler;
        };
        LanguageChanged += handler;
    }

    public static void SetLanguage(string cultureName)
    {
        // Any name starting with "ar", such as "ar-SA", selects Arabic; every other name, for
        // example "fr-FR", falls back to English.
        var isArabic = cultureName.StartsWith("ar", StringComparison.OrdinalIgnoreCase);
        var langCode = isArabic ? "ar" : "en";

        var uri = new Uri(string.Format(LangPathFormat, langCode), UriKind.Relative);
        var dict = new ResourceDictionary { Source = uri };

        var merged = System.Windows.Application.Current.Resources.MergedDictionaries;
        // The previous language dictionary is found by the "Lang." substring in its source path
        // and removed, so only one language dictionary stays merged; if none is found, the new one
        // is simply added.
        var oldLang = merged.FirstOrDefault(d => d.Source is not null && d.Source.OriginalString.Contains("Lang."));
        if (oldLang is not null)
        {
            merged.Remove(oldLang);
        }

        merged.Add(dict);
        // CurrentCulture is normalised to one of two values, ar-EG or en-US, whatever exact name
        // was passed in.
        CurrentCulture = isArabic ? "ar-EG" : "en-US";
        ApplyCultureInfo(CurrentCulture);
        // Persist selection
        Settings.Default.Language = CurrentCulture;
        Settings.Default.Save();

        // Raised last, after resources, culture and settings are all updated, so handlers observe
        // the new state.
        LanguageChanged?.Invoke(null, EventArgs.Empty);
    }

    private static void ApplyCultureInfo(string cultureName)
    {
        var info = System.Globalization.CultureInfo.GetCultureInfo(cultureName);
        // Both the defaults for threads created later and the calling thread's own culture are
        // set, so formatting on either follows the new language.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = info;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = info;
        System.Globalization.CultureInfo.CurrentCulture = info;
        System.Globalization.CultureInfo.CurrentUICulture = info;
    }
}
