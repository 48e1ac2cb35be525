/*
 * Backs the contracts tab of an employee profile. LoadContractsAsync must run first: it records
 * the employee id the commands use, fills Contracts by start date, newest first, and picks the
 * current contract. Each command checks a Contracts permission on the session user and calls the
 * contract service. On success it goes through ChangedAsync, which reloads the list and broadcasts
 * EmployeeContractChangedMessage so other views of the employee reload.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs.Contract;
using HRSystem.Client.Helpers;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

/// <summary>The profile's contracts tab: an employee's contracts, newest first, with create, delete and terminate.</summary>
public partial class EmployeeProfileContractsViewModel : ObservableObject
{
    private readonly IContractService _contractService;
    private readonly IEmployeeProfileLogger _logger;
    private readonly INotificationService _notifications;
    private readonly ISessionManager _sessionManager;
    /// <summary>
    /// Set only by LoadContractsAsync. Until then it is Guid.Empty, and a create or change message
    /// would carry that value.
    /// </summary>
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

    public IReadOnlyList<EmploymentType> EmploymentTypes { get; } = Enum.GetValues<EmploymentType>().Distinct().ToList();

    public IReadOnlyList<Currency> Currencies => Currency.All;

    [ObservableProperty] private bool _isCreateFormOpen;
    [ObservableProperty] private DateTime? _newStartDate;
    [ObservableProperty] private DateTime? _newEndDate;
    [ObservableProperty] private EmploymentType _newEmploymentType;
    [ObservableProperty] private decimal? _newSalary;
    [ObservableProperty] private string _newSalaryCurrency = string.Empty;
    [ObservableProperty] private string _newNotes = string.Empty;

    /// <summary>Opens the new-contract form with the current contract's terms, or the nationality's currency.</summary>
    [RelayCommand]
    private void OpenCreateContract()
    {
        NewStartDate = DateTime.Today;
        NewEndDate = null;
        // Without a current contract, the form starts as full time with no salary and a currency
        // derived from the nationality.
        NewEmploymentType = CurrentContract?.EmploymentType ?? EmploymentType.FullTime;
        NewSalary = CurrentContract?.Salary;
        NewSalaryCurrency = CurrentContract?.SalaryCurrency ?? Currency.CodeForNationality(Nationality);
        NewNotes = string.Empty;
        IsCreateFormOpen = true;
    }

    [RelayCommand]
    private void CancelCreateContract() => IsCreateFormOpen = false;

    [RelayCommand]
    private async Task CreateContractAsync()
    {
        // Without the Contracts/Create permission, the command returns without any message.
        if (!PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Contracts", "Create"))
            return;
        // Start date and salary are required, and the end date is optional. Notes are trimmed,
        // blank notes are sent as null, and the currency code is normalized before sending.
        if (NewStartDate is not { } start || NewSalary is not { } salary)
        {
            _notifications.ShowError("Contracts", Res("Contract_FieldsRequired"));
            return;
        }
        var dto = new CreateContractDto(_employeeId, DateOnly.FromDateTime(start),
            NewEndDate is { } end ? DateOnly.FromDateTime(end) : null, NewEmploymentType, salary,
            Currency.NormalizeCode(NewSalaryCurrency), null, null, string.IsNullOrWhiteSpace(NewNotes) ? null : NewNotes.Trim());
        try
        {
            // A null result counts as a refusal and leaves the form open with its values.
            if (await _contractService.CreateAsync(dto) is null)
            {
                _notifications.ShowError("Contracts", EmployeeProfileMessages.ApiRequestFailed);
                return;
            }
        }
        catch (ApiException)
        {
            // The API client has already shown the server's message.
            return;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(CreateContractAsync));
            _notifications.ShowError("Contracts", ex.Message);
            return;
        }
        // The form closes only after a successful create; then the list reloads and the change is
        // announced.
        IsCreateFormOpen = false;
        await ChangedAsync();
    }

    public async Task LoadContractsAsync(Guid employeeId)
    {
        // The id is stored before the request, so later commands target this employee even if the
        // load fails.
        _employeeId = employeeId;
        IsLoading = true;
        try
        {
            var contracts = await _contractService.GetByEmployeeAsync(employeeId);
            Contracts.Clear();
            foreach (var contract in contracts.OrderByDescending(c => c.StartDate))
                Contracts.Add(contract);
            // Null when no contract is flagged current; the create form then falls back to
            // defaults.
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
        // A null row or a missing Contracts/Delete permission ends the command quietly. A false
        // answer shows the generic request-failed message.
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
        // Terminating checks the Contracts/Update permission and passes null as the second
        // argument.
        if (contract is null || !PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Contracts", "Update"))
            return;
        if (await _contractService.TerminateAsync(contract.Id, null))
            await ChangedAsync();
        else
            _notifications.ShowError("Contracts", EmployeeProfileMessages.ApiRequestFailed);
    }

    /// <summary>
    /// The reload finishes before the message is sent, so this tab already shows the new list when
    /// the message goes out.
    /// </summary>
    private async Task ChangedAsync()
    {
        await LoadContractsAsync(_employeeId);
        WeakReferenceMessenger.Default.Send(new EmployeeContractChangedMessage(_employeeId));
    }

    /// <summary>
    /// A missing resource key, or no running application, shows the key itself.
    /// </summary>
    private static string Res(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;
}
