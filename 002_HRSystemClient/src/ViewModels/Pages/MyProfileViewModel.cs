/*
 * Loads the signed-in user's profile through the me-service, copies it into bindable form fields,
 * and sends those fields back when the user saves. RefreshAsync and SaveAsync both pass the
 * server's response to Apply, so after either call the form shows the last profile the server
 * returned. IsLoading is set before each call and cleared in a finally block. SaveAsync needs a
 * loaded Profile, because the employee code and the department, position and manager it sends come
 * from that profile and not from the form.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>The signed-in user's own profile: the account and, for an employee, the employee record.</summary>
public partial class MyProfileViewModel : ObservableObject, IRefreshable
{
    private readonly IMeService _meService;
    private readonly INotificationService _notifications;

    public MyProfileViewModel(IMeService meService, INotificationService notifications)
    {
        _meService = meService;
        _notifications = notifications;
        // The task is discarded so construction returns at once; IsLoading is already true by
        // then, and the fields stay empty until the first response arrives.
        _ = RefreshAsync();
    }

    [ObservableProperty] private MyProfileResponseDto? _profile;
    [ObservableProperty] private bool _isLoading;

    // The self-service fields; an account without an employee record edits only its phone number.
    [ObservableProperty] private string _phoneNumber = string.Empty;
    [ObservableProperty] private string _mobileNumber = string.Empty;
    [ObservableProperty] private string _personalEmail = string.Empty;
    [ObservableProperty] private string? _address;
    [ObservableProperty] private string? _city;
    [ObservableProperty] private string? _state;
    [ObservableProperty] private string? _country;
    [ObservableProperty] private string? _postalCode;
    [ObservableProperty] private string? _emergencyContactName;
    [ObservableProperty] private string? _emergencyContactRelation;
    [ObservableProperty] private string? _emergencyContactPhone;

    [RelayCommand]
    public async Task RefreshAsync()
    {
        IsLoading = true;
        try
        {
            Apply(await _meService.GetMyProfileAsync());
        }
        catch (ApiException)
        {
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// The server writes every self-service field, and for administrators also the code,
    /// department, position and manager, so those go back as loaded.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        // Without a loaded profile there is no source for the code and assignment fields the
        // update needs, so nothing is sent.
        if (Profile is null) return;
        var employee = Profile.Employee;
        var dto = new UpdateMyProfileDto(
            PhoneNumber, MobileNumber, PersonalEmail, Address, City, State, Country, PostalCode,
            EmergencyContactName, EmergencyContactRelation, EmergencyContactPhone,
            EmployeeCode: employee?.EmployeeCode ?? Profile.Account.EmployeeCode,
            DepartmentId: employee?.DepartmentId,
            PositionId: employee?.PositionId,
            ManagerId: employee?.ManagerId);

        IsLoading = true;
        try
        {
            Apply(await _meService.UpdateMyProfileAsync(dto));
            _notifications.ShowSuccess(Res("Nav_MyProfile"), Res("Settings_Saved"));
        }
        catch (ApiException)
        {
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void Apply(MyProfileResponseDto? profile)
    {
        // A null response keeps Profile and every field at their previous values rather than
        // blanking the form.
        if (profile is null) return;
        Profile = profile;
        var e = profile.Employee;
        // The phone comes from the employee record when one exists, otherwise from the account.
        // For an account with no employee record, PhoneNumber becomes the account phone,
        // MobileNumber and PersonalEmail become empty strings, and the address and emergency
        // fields become null.
        PhoneNumber = e?.PhoneNumber ?? profile.Account.PhoneNumber;
        MobileNumber = e?.MobileNumber ?? string.Empty;
        PersonalEmail = e?.PersonalEmail ?? string.Empty;
        Address = e?.Address;
        City = e?.City;
        State = e?.State;
        Country = e?.Country;
        PostalCode = e?.PostalCode;
        EmergencyContactName = e?.EmergencyContactName;
        EmergencyContactRelation = e?.EmergencyContactRelation;
        EmergencyContactPhone = e?.EmergencyContactPhone;
    }

    /// <summary>
    /// Looks the key up in the WPF application resources and falls back to the key itself when
    /// there is no current Application or the lookup yields no string.
    /// </summary>
    private static string Res(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;
}
