/*
 * Drives the login screen: it checks the tenant domain with the session manager as the user types,
 * then signs in with email and password and replaces the login window with the main window. Tenant
 * checks can overlap, so each one takes a number from a shared counter and drops its result if a
 * newer check or a cleared domain has moved the counter on. LoginAsync validates the tenant itself
 * whenever no check has succeeded, so it does not rely on an earlier check having finished.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Services;
using HRSystem.Client.Views;
using Microsoft.Extensions.DependencyInjection;

namespace HRSystem.Client.ViewModels;

public partial class LoginViewModel : ObservableObject
{
    private readonly ISessionManager _sessionManager;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isTenantValid;

    /// <summary>
    /// Raised by every check that starts and by clearing the domain. For example, typing "a" then
    /// "ab" starts checks 1 and 2; if check 1 answers last, it sees 2 and returns without touching
    /// the status.
    /// </summary>
    private int _tenantValidationVersion;

    public LoginViewModel(ISessionManager sessionManager)
    {
        _sessionManager = sessionManager;

        // Pre-fill tenant if previously saved
        if (!string.IsNullOrEmpty(_sessionManager.CurrentTenantDomain))
        {
            // Assigning the generated property also runs OnTenantDomainChanged for this value.
            TenantDomain = _sessionManager.CurrentTenantDomain;
            _ = ValidateTenantAsync();
        }
    }

    [ObservableProperty]
    private string _email = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string _tenantDomain = string.Empty;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private string _tenantStatus = string.Empty;

    partial void OnTenantDomainChanged(string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            _ = ValidateTenantAsync();
        }
        else
        {
            // Moving the counter makes any check still running for the old text discard its
            // answer, so a late "✓" cannot reappear after the box is cleared.
            _tenantValidationVersion++;
            TenantStatus = string.Empty;
            IsTenantValid = false;
        }
    }

    [RelayCommand]
    private async Task ValidateTenantAsync()
    {
        var version = ++_tenantValidationVersion;
        if (string.IsNullOrWhiteSpace(TenantDomain))
        {
            TenantStatus = string.Empty;
            IsTenantValid = false;
            return;
        }

        TenantStatus = "Validating...";
        // Marked invalid while pending, so a login started now checks the tenant again instead of
        // trusting the previous domain's result.
        IsTenantValid = false;

        try
        {
            var result = await _sessionManager.ValidateTenantAsync(TenantDomain, false);
            // A newer check or a cleared domain has replaced this one, and its result is left to
            // that one.
            if (version != _tenantValidationVersion)
            {
                return;
            }
            if (result.IsValid)
            {
                TenantStatus = $"✓ {result.TenantName}";
                IsTenantValid = true;
                ErrorMessage = string.Empty;
            }
            else
            {
                TenantStatus = $"✗ {result.ErrorMessage ?? "Invalid tenant"}";
                IsTenantValid = false;
            }
        }
        catch (Exception ex)
        {
            if (version != _tenantValidationVersion)
            {
                return;
            }
            TenantStatus = "✗ Connection error";
            IsTenantValid = false;
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand]
    private async Task LoginAsync()
    {
        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Password))
        {
            ErrorMessage = "Email and password are required";
            return;
        }

        if (string.IsNullOrWhiteSpace(TenantDomain))
        {
            ErrorMessage = "Tenant domain is required";
            return;
        }

        IsLoading = true;
        ErrorMessage = string.Empty;

        try
        {
            // Validate tenant if not already valid
            if (!IsTenantValid)
            {
                // This direct call does not touch the counter or TenantStatus; a failure is
                // reported only through ErrorMessage.
                var tenantResult = await _sessionManager.ValidateTenantAsync(TenantDomain, false);
                if (!tenantResult.IsValid)
                {
                    ErrorMessage = tenantResult.ErrorMessage ?? "Invalid tenant domain";
                    return;
                }
                IsTenantValid = true;
            }

            var result = await _sessionManager.LoginAsync(Email, Password);
            if (result.Success)
            {
                // Open main window and close login
                var mainWindow = AppExtensions.Services.GetRequiredService<MainWindow>();
                // The main window is shown before the login window is closed; the loop closes only
                // the first LoginWindow it finds.
                mainWindow.Show();

                // Close login window
                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    if (window is LoginWindow)
                    {
                        window.Close();
                        break;
                    }
                }
            }
            else
            {
                ErrorMessage = result.ErrorMessage ?? "Login failed";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"An error occurred: {ex.Message}";
        }
        finally
        {
            // Runs on every path, including the early return after a failed tenant check, so the
            // loading state is always cleared.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Ends the whole application, not just the login window.
        System.Windows.Application.Current.Shutdown();
    }
}
