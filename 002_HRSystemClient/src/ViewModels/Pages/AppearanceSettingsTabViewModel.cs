/*
 * Lets the user pick a font family and a font size level, seeding both from the managers' current
 * values and passing every later change straight to FontFamilyManager or FontSizeManager through
 * the generated change hooks. IsSmall, IsMedium and IsLarge mirror the chosen size for
 * toggle-style bindings, and SelectSize turns a string parameter into the size enum.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

public partial class AppearanceSettingsTabViewModel : ObservableObject
{
    public IReadOnlyList<string> AvailableFontFamilies => FontFamilyManager.AvailableFamilies;

    [ObservableProperty]
    private string _selectedFontFamily = FontFamilyManager.CurrentFamily;

    partial void OnSelectedFontFamilyChanged(string value)
        => FontFamilyManager.SetFontFamily(value);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSmall))]
    [NotifyPropertyChangedFor(nameof(IsMedium))]
    [NotifyPropertyChangedFor(nameof(IsLarge))]
    private FontSizeLevel _selectedFontSize = FontSizeManager.CurrentLevel;

    partial void OnSelectedFontSizeChanged(FontSizeLevel value)
        => FontSizeManager.SetFontSize(value);

    public bool IsSmall  => SelectedFontSize == FontSizeLevel.Small;
    public bool IsMedium => SelectedFontSize == FontSizeLevel.Medium;
    public bool IsLarge  => SelectedFontSize == FontSizeLevel.Large;

    [RelayCommand]
    private void SelectSize(string? size)
    {
        // A null or unparseable string leaves SelectedFontSize untouched, so the manager is not
        // called.
        if (Enum.TryParse<FontSizeLevel>(size, out var level))
            SelectedFontSize = level;
    }

    public Task LoadAsync() => Task.CompletedTask;
}
