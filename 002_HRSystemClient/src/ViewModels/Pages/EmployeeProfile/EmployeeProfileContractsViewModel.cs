using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs.Contract;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

/// <summary>The profile's contracts tab: an employee's contracts, newest first, with delete and terminate.</summary>
public partial class EmployeeProfileContractsViewModel : ObservableObject
{
    private readonly IContractService _contractService;
    private readonly IEmployeeProfileLogger _logger;
    private readonly INotificationService _notifications;
    private readonly ISessionManager _sessionManager;
    private Guid _employeeId;

    public EmployeeProfileContractsViewModel(
        IContractService contractService,
        IEmployeeProfileLogger logger,
        INotificationService notifications,
        ISessionManager sessionManager)
    {
        _contractService = contractService;
        _logger = logger;
        _notifications = notifications;
        _sessionManager = sessionManager;
    }

    public ObservableCollection<ContractDto> Contracts { get; } = [];

    [ObservableProperty] private ContractDto? _currentContract;
    [ObservableProperty] private bool _isLoading;

    /// <summary>The employee's nationality, which the contract forms show beside the contract.</summary>
    [ObservableProperty] private string? _nationality;

    public void SetNationality(string? nationality) => Nationality = nationality;

    public async Task LoadContractsAsync(Guid employeeId)
    {
        _employeeId = employeeId;
        IsLoading = true;
        try
        {
            var contracts = await _contractService.GetByEmployeeAsync(employeeId);
            Contracts.Clear();
            foreach (var contract in contracts.OrderByDescending(c => c.StartDate))
                Contracts.Add(contract);
            CurrentContract = Contracts.FirstOrDefault(c => c.IsCurrent);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(LoadContractsAsync));
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task DeleteContractAsync(ContractDto? contract)
    {
        if (contract is null || !PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Contracts", "Delete"))
            return;
        if (await _contractService.DeleteAsync(contract.Id))
            await ChangedAsync();
        else
            _notifications.ShowError("Contracts", EmployeeProfileMessages.ApiRequestFailed);
    }

    [RelayCommand]
    private async Task TerminateContractAsync(ContractDto? contract)
    {
        if (contract is null || !PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Contracts", "Update"))
            return;
        if (await _contractService.TerminateAsync(contract.Id, null))
            await ChangedAsync();
        else
            _notifications.ShowError("Contracts", EmployeeProfileMessages.ApiRequestFailed);
    }

    private async Task ChangedAsync()
    {
        await LoadContractsAsync(_employeeId);
        WeakReferenceMessenger.Default.Send(new EmployeeContractChangedMessage(_employeeId));
    }
}
