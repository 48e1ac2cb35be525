/*
 * Keeps browser-style history, with a back stack and a forward stack around the current step.
 * NavigateTo pushes the current step onto the back stack, while GoBack and GoForward move it
 * between the stacks. Each move calls OnNavigatedFromAsync on the step being left and
 * OnNavigatedToAsync on the new step after property notifications, without awaiting either.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace HRSystem.Client.ViewModels.Navigation;

public sealed class PageNavigator : ObservableObject, IPageNavigator
{
    private readonly Stack<BaseViewModel> _backStack = new();
    private readonly Stack<BaseViewModel> _forwardStack = new();

    private BaseViewModel? _currentStep;
    public BaseViewModel? CurrentStep
    {
        get => _currentStep;
        // SetProperty raises PropertyChanged only when the reference actually changes.
        private set => SetProperty(ref _currentStep, value);
    }

    public bool CanGoBack => _backStack.Count > 0;
    public bool CanGoForward => _forwardStack.Count > 0;

    public void NavigateTo(BaseViewModel step)
    {
        if (_currentStep != null)
        {
            _currentStep.OnNavigatedFromAsync();
            _backStack.Push(_currentStep);
        }

        // A fresh navigation discards any forward history.
        _forwardStack.Clear();
        CurrentStep = step;
        // CanGoBack and CanGoForward are computed, so their change notifications must be raised by
        // hand.
        NotifyNavigationStateChanged();
        step.OnNavigatedToAsync();
    }

    public void GoBack()
    {
        if (!CanGoBack) return;

        // For example, with back [A] and current B, GoBack leaves forward [B] and current A.
        _currentStep?.OnNavigatedFromAsync();
        if (_currentStep != null)
            _forwardStack.Push(_currentStep);

        CurrentStep = _backStack.Pop();
        NotifyNavigationStateChanged();
        _currentStep?.OnNavigatedToAsync();
    }

    public void GoForward()
    {
        if (!CanGoForward) return;

        _currentStep?.OnNavigatedFromAsync();
        if (_currentStep != null)
            _backStack.Push(_currentStep);

        CurrentStep = _forwardStack.Pop();
        NotifyNavigationStateChanged();
        _currentStep?.OnNavigatedToAsync();
    }

    public void ClearHistory()
    {
        _backStack.Clear();
        _forwardStack.Clear();
        // No OnNavigatedFromAsync call is made for the step being cleared.
        CurrentStep = null;
        NotifyNavigationStateChanged();
    }

    private void NotifyNavigationStateChanged()
    {
        OnPropertyChanged(nameof(CanGoBack));
        OnPropertyChanged(nameof(CanGoForward));
    }
}
