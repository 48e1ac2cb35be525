/*
 * Strings are never cached: each indexer read looks the key up in the application resources, so
 * after a language swap a single "Item[]" notification refreshes every bound key with the newly
 * merged dictionary's values.
 */
using System.ComponentModel;
using System.Windows;

namespace HRSystem.Client.Services;

/// <summary>
/// UI-facing facade over <see cref="LocalizationManager"/> and the
/// <c>Lang.*.xaml</c> resource dictionaries. Exposes a
/// <c>Localization[Key]</c> indexer for bindings and raises change
/// notifications when the language changes.
/// </summary>
public sealed class LocalizationProxy : INotifyPropertyChanged
{
    public LocalizationProxy()
    {
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            // "Item[]" is the property name WPF bindings use for indexers, so all
            // Localization[Key] bindings update at once.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentCulture)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentFlow)));
        };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string this[string key]
    {
        get
        {
            var resources = System.Windows.Application.Current?.Resources;
            if (resources is not null && resources.Contains(key))
            {
                // Missing keys and non-string resources both come back as the key in brackets,
                // e.g. "[Save]", which keeps gaps visible on screen.
                return resources[key] as string ?? $"[{key}]";
            }
            return $"[{key}]";
        }
    }

    public string CurrentCulture => LocalizationManager.CurrentCulture;

    /// <summary>
    /// Only the exact ar-EG value yields right-to-left; SetLanguage normalises every Arabic choice
    /// to that value.
    /// </summary>
    public FlowDirection CurrentFlow =>
        LocalizationManager.CurrentCulture == "ar-EG" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
}
