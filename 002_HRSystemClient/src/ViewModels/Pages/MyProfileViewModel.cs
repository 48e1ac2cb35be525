using CommunityToolkit.Mvvm.ComponentModel;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>The signed-in user's own profile: the account and, for an employee, the employee record.</summary>
public partial class MyProfileViewModel : ObservableObject, IRefreshable
{
    private readonly IMeService _meService;

    public MyProfileViewModel(IMeService meService)
    {
        _meService = meService;
        _ = RefreshAsync();
    }

    [ObservableProperty] private MyProfileResponseDto? _profile;
    [ObservableProperty] private bool _isLoading;

    public async Task RefreshAsync()
    {
        IsLoading = true;
        try
        {
            Profile = await _meService.GetMyProfileAsync();
        }
        catch (ApiException)
        {
        }
        finally
        {
            IsLoading = false;
        }
    }
}
