using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>The performance page: dashboard, the reviews and goals lists, and a review's detail panel.</summary>
public partial class PerformanceViewModel : ObservableObject, IRefreshable
{
    private readonly IPerformanceService _performanceService;

    public PerformanceViewModel(IPerformanceService performanceService)
    {
        _performanceService = performanceService;
        _ = RefreshAsync();
    }

    [ObservableProperty] private int _selectedTabIndex;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private PerformanceDashboardDto? _dashboard;
    [ObservableProperty] private PerformanceReviewDto? _selectedReview;
    [ObservableProperty] private bool _isReviewDetailOpen;

    public ObservableCollection<PerformanceReviewListDto> Reviews { get; } = [];
    public ObservableCollection<PerformanceGoalListDto> Goals { get; } = [];

    public async Task RefreshAsync()
    {
        IsLoading = true;
        try
        {
            Dashboard = await _performanceService.GetDashboardAsync();
            var reviews = await _performanceService.GetReviewsAsync(new PerformanceReviewFilterDto());
            Reviews.Clear();
            foreach (var review in reviews?.Items ?? []) Reviews.Add(review);
            var goals = await _performanceService.GetGoalsAsync(new PerformanceGoalFilterDto());
            Goals.Clear();
            foreach (var goal in goals?.Items ?? []) Goals.Add(goal);
        }
        catch (ApiException)
        {
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void SelectTab(string? index)
    {
        if (int.TryParse(index, out var tab)) SelectedTabIndex = tab;
    }

    [RelayCommand]
    private async Task OpenReviewDetailAsync(PerformanceReviewListDto? review)
    {
        if (review is null) return;
        SelectedReview = await _performanceService.GetReviewByIdAsync(review.Id);
        IsReviewDetailOpen = SelectedReview is not null;
    }

    [RelayCommand]
    private void CloseReviewDetail()
    {
        IsReviewDetailOpen = false;
        SelectedReview = null;
    }
}
