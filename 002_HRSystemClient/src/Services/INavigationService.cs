/*
 * Navigates by type, exposes the current content, and raises Navigated with an object argument.
 */
namespace HRSystem.Client.Services;

public interface INavigationService
{
    object? CurrentContent { get; }
    event EventHandler<object>? Navigated;

    void NavigateTo<T>() where T : class;
}
