/*
 * Base class for view models. It adds validation and change notification, and re-raises Title,
 * Subtitle and HelpText whenever the language changes. It also supplies do-nothing navigation
 * hooks that subclasses override.
 */
using System.Threading.Tasks;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels;

public abstract class BaseViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableValidator
{
    protected BaseViewModel()
    {
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Subtitle));
            OnPropertyChanged(nameof(HelpText));
        };
    }

    public virtual string Title => string.Empty;
    public virtual string Subtitle => string.Empty;
    public virtual string HelpText => string.Empty;

    public virtual Task OnNavigatedToAsync() => Task.CompletedTask;
    public virtual Task OnNavigatedFromAsync() => Task.CompletedTask;

    /// <summary>
    /// Looks up the key in application resources and returns the key itself when no string is
    /// found, so the result is never null.
    /// </summary>
    protected static string Res(string key) =>
        System.Windows.Application.Current.Resources[key] as string ?? key;
}
