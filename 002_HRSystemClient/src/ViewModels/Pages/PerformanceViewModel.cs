/*
 * Drives the performance page: dashboard and report figures, the reviews and goals lists, a cycle
 * filter, a review detail panel, and forms for starting a cycle and creating or editing goals. The
 * constructor starts loading cycles and a full refresh without awaiting either one. Changing
 * SelectedCycle reruns RefreshAsync, which narrows the dashboard, the report and the reviews to
 * CycleId; the goals are not narrowed. Server calls catch ApiException, HttpRequestException and
 * TenantException and keep the current state. A saved review reloads everything, a saved goal
 * reloads only the goals, and a started cycle reloads the cycle list and then everything.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>The performance page: dashboard, the reviews and goals lists, and a review's detail panel.</summary>
public partial class PerformanceViewModel : ObservableObject, IRefreshable
{
    private readonly IPerformanceService _performanceService;
    private readonly IEmployeeService _employeeService;
    private readonly INotificationService _notifications;
    /// <summary>
    /// The id of the goal last loaded into the edit form. The update and progress commands read it,
    /// and nothing clears it afterwards.
    /// </summary>
    private Guid? _editingGoalId;

    public PerformanceViewModel(IPerformanceService performanceService, IEmployeeService employeeService, INotificationService notifications)
    {
        _performanceService = performanceService;
        _employeeService = employeeService;
        _notifications = notifications;
        // Both loads run at the same time. At this point no cycle is selected, so the first
        // refresh is unfiltered.
        _ = LoadCyclesAsync();
        _ = RefreshAsync();
    }

    [ObservableProperty] private int _selectedTabIndex;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private PerformanceDashboardDto? _dashboard;
    [ObservableProperty] private PerformanceReportDto? _report;
    [ObservableProperty] private PerformanceReviewSummaryDto? _reviewSummary;
    /// <summary>
    /// Every assignment, including to null, triggers OnSelectedCycleChanged and therefore a full
    /// refresh.
    /// </summary>
    [ObservableProperty] private PerformanceReviewCycleSelectDto? _selectedCycle;
    [ObservableProperty] private PerformanceReviewDto? _selectedReview;
    [ObservableProperty] private bool _isReviewDetailOpen;
    [ObservableProperty] private decimal? _reviewScore;
    [ObservableProperty] private string _reviewFeedback = string.Empty;

    [ObservableProperty] private bool _isStartCycleOpen;
    [ObservableProperty] private string _cycleName = string.Empty;
    [ObservableProperty] private string _cycleDescription = string.Empty;
    [ObservableProperty] private DateTime? _cycleStartDate;
    [ObservableProperty] private DateTime? _cycleEndDate;
    [ObservableProperty] private ReviewerAssignment _cycleReviewerAssignment;
    [ObservableProperty] private CyclePreviewDto? _cyclePreview;

    [ObservableProperty] private bool _isCreateGoalOpen;
    [ObservableProperty] private bool _isEditGoalOpen;
    [ObservableProperty] private EmployeeSelectDto? _goalEmployee;
    [ObservableProperty] private string _goalTitle = string.Empty;
    [ObservableProperty] private string _goalDescription = string.Empty;
    [ObservableProperty] private GoalCategory _goalCategory;
    [ObservableProperty] private GoalPriority _goalPriority = GoalPriority.Medium;
    [ObservableProperty] private DateTime? _goalDueDate;
    [ObservableProperty] private int _goalProgress;
    [ObservableProperty] private GoalStatus _goalStatus;

    public ObservableCollection<PerformanceReviewListDto> Reviews { get; } = [];
    public ObservableCollection<PerformanceGoalListDto> Goals { get; } = [];
    public ObservableCollection<PerformanceReviewCycleSelectDto> Cycles { get; } = [];
    public ObservableCollection<EmployeeSelectDto> Employees { get; } = [];

    /// <summary>
    /// Each enum value is paired with its resource key, the prefix plus the value's name; for
    /// example ReviewerAssignment.ManagerLed gets "PerfAssign_ManagerLed".
    /// </summary>
    public LocalizedOption[] ReviewerAssignmentOptions { get; } = OptionsOf<ReviewerAssignment>("PerfAssign_");
    public LocalizedOption[] GoalCategoryOptions { get; } = OptionsOf<GoalCategory>("PerfCat_");
    public LocalizedOption[] GoalPriorityOptions { get; } = OptionsOf<GoalPriority>("PerfPriority_");
    public LocalizedOption[] GoalStatusOptions { get; } = OptionsOf<GoalStatus>("PerfGoalStatus_");

    /// <summary>The cycle the dashboard, reviews and reports are narrowed to; the "all cycles" entry has an empty id.</summary>
    private Guid? CycleId => SelectedCycle?.Id is { } id && id != Guid.Empty ? id : null;

    [RelayCommand]
    public async Task RefreshAsync()
    {
        IsLoading = true;
        try
        {
            // CycleId is null both when nothing is selected and when the all-cycles entry is
            // chosen. The calls run one after another, so a failure skips the later loads and
            // keeps the earlier results.
            Dashboard = await _performanceService.GetDashboardAsync(new PerformanceDashboardFilterDto { CycleId = CycleId });
            Report = await _performanceService.GetReportsAsync(new PerformanceReportFilterDto { CycleId = CycleId });
            await LoadReviewsAsync();
            await LoadGoalsAsync();
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task LoadCyclesAsync()
    {
        try
        {
            // A null list is treated as empty, so the all-cycles entry is still added.
            var cycles = await _performanceService.GetCycleSelectListAsync() ?? [];
            Cycles.Clear();
            // This entry's Guid.Empty id is what CycleId turns into null, the unfiltered request.
            Cycles.Add(new PerformanceReviewCycleSelectDto(Guid.Empty, Res("Perf_AllCycles")));
            foreach (var cycle in cycles) Cycles.Add(cycle);
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    private async Task LoadReviewsAsync()
    {
        ReviewSummary = await _performanceService.GetReviewSummaryAsync(CycleId);
        // A single request with page size 200; no further pages are requested here.
        var reviews = await _performanceService.GetReviewsAsync(new PerformanceReviewFilterDto { CycleId = CycleId, PageSize = 200 });
        Reviews.Clear();
        foreach (var review in reviews?.Items ?? []) Reviews.Add(review);
    }

    private async Task LoadGoalsAsync()
    {
        // Goals are requested without a cycle, so the cycle filter does not affect this list.
        var goals = await _performanceService.GetGoalsAsync(new PerformanceGoalFilterDto { PageSize = 200 });
        Goals.Clear();
        foreach (var goal in goals?.Items ?? []) Goals.Add(goal);
    }

    partial void OnSelectedCycleChanged(PerformanceReviewCycleSelectDto? value) => _ = RefreshAsync();

    [RelayCommand]
    private void SelectTab(string? index)
    {
        // The tab arrives as a string command parameter; text that does not parse leaves the
        // current tab unchanged.
        if (int.TryParse(index, out var tab)) SelectedTabIndex = tab;
    }

    [RelayCommand]
    private async Task OpenReviewDetailAsync(PerformanceReviewListDto? review)
    {
        if (review is null) return;
        try
        {
            SelectedReview = await _performanceService.GetReviewByIdAsync(review.Id);
            ReviewScore = SelectedReview?.Score;
            ReviewFeedback = SelectedReview?.ManagerFeedback ?? string.Empty;
            // The panel opens only when the server returned a review. The score and feedback are
            // first copied into the editable fields.
            IsReviewDetailOpen = SelectedReview is not null;
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    [RelayCommand]
    private void CloseReviewDetail()
    {
        IsReviewDetailOpen = false;
        SelectedReview = null;
    }

    [RelayCommand]
    private async Task UpdateReviewAsync()
    {
        if (SelectedReview is null) return;
        // Blank feedback is sent as null, and other feedback is trimmed; for example "  Good  " is
        // sent as "Good".
        await SaveReviewAsync(() => _performanceService.UpdateReviewAsync(SelectedReview.Id, new UpdatePerformanceReviewDto
        {
            Score = ReviewScore,
            ManagerFeedback = string.IsNullOrWhiteSpace(ReviewFeedback) ? null : ReviewFeedback.Trim()
        }));
    }

    [RelayCommand]
    private async Task ApproveReviewAsync()
    {
        if (SelectedReview is null) return;
        await SaveReviewAsync(() => _performanceService.ApproveReviewAsync(SelectedReview.Id, new ApprovePerformanceReviewDto
        {
            ManagerFeedback = string.IsNullOrWhiteSpace(ReviewFeedback) ? null : ReviewFeedback.Trim()
        }));
    }

    private async Task SaveReviewAsync(Func<Task<PerformanceReviewDto?>> save)
    {
        try
        {
            // A null result keeps the previous SelectedReview, and the success message and full
            // refresh still run.
            SelectedReview = await save() ?? SelectedReview;
            _notifications.ShowSuccess(Res("Nav_Performance"), Res("Perf_ReviewSaved"));
            await RefreshAsync();
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    [RelayCommand]
    private void OpenStartCycle()
    {
        CycleName = string.Empty;
        CycleDescription = string.Empty;
        // The form is reset to run from today to one month later, led by managers, with no
        // preview.
        CycleStartDate = DateTime.Today;
        CycleEndDate = DateTime.Today.AddMonths(1);
        CycleReviewerAssignment = ReviewerAssignment.ManagerLed;
        CyclePreview = null;
        IsStartCycleOpen = true;
    }

    [RelayCommand]
    private void CloseStartCycle() => IsStartCycleOpen = false;

    /// <summary>
    /// Preview and start share this builder, so a preview describes exactly what starting would
    /// send; missing dates fall back to today.
    /// </summary>
    private CreatePerformanceReviewCycleDto BuildCycle() => new()
    {
        Name = CycleName.Trim(),
        Description = string.IsNullOrWhiteSpace(CycleDescription) ? null : CycleDescription.Trim(),
        StartDate = DateOnly.FromDateTime(CycleStartDate ?? DateTime.Today),
        EndDate = DateOnly.FromDateTime(CycleEndDate ?? DateTime.Today),
        ReviewerAssignment = CycleReviewerAssignment
    };

    [RelayCommand]
    private async Task PreviewCycleAsync()
    {
        try
        {
            CyclePreview = await _performanceService.PreviewCycleAsync(BuildCycle());
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    [RelayCommand]
    private async Task StartCycleAsync()
    {
        try
        {
            // A null result from the server leaves the dialog open.
            if (await _performanceService.CreateCycleAsync(BuildCycle()) is null) return;
            IsStartCycleOpen = false;
            _notifications.ShowSuccess(Res("Nav_Performance"), Res("Perf_CycleStarted"));
            // The cycles are reloaded before the refresh so the new cycle appears in the filter.
            await LoadCyclesAsync();
            await RefreshAsync();
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    [RelayCommand]
    private async Task OpenCreateGoalAsync()
    {
        // Progress and status are not reset because the create request does not send them.
        GoalEmployee = null;
        GoalTitle = string.Empty;
        GoalDescription = string.Empty;
        GoalCategory = GoalCategory.Technical;
        GoalPriority = GoalPriority.Medium;
        GoalDueDate = DateTime.Today.AddMonths(3);
        IsCreateGoalOpen = true;
        // The employee list is fetched once and then reused; the dialog opens before the list
        // arrives.
        if (Employees.Count > 0) return;
        try
        {
            foreach (var employee in await _employeeService.GetEmployeesForSelectAsync() ?? []) Employees.Add(employee);
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    [RelayCommand]
    private void CloseCreateGoal() => IsCreateGoalOpen = false;

    [RelayCommand]
    private async Task CreateGoalAsync()
    {
        await SaveGoalAsync(() => _performanceService.CreateGoalAsync(new CreatePerformanceGoalDto
        {
            EmployeeId = GoalEmployee?.Id ?? Guid.Empty,
            Title = GoalTitle.Trim(),
            Description = string.IsNullOrWhiteSpace(GoalDescription) ? null : GoalDescription.Trim(),
            Category = GoalCategory,
            Priority = GoalPriority,
            DueDate = DateOnly.FromDateTime(GoalDueDate ?? DateTime.Today)
        }));
    }

    [RelayCommand]
    private async Task OpenEditGoalAsync(PerformanceGoalListDto? row)
    {
        if (row is null) return;
        try
        {
            var goal = await _performanceService.GetGoalByIdAsync(row.Id);
            if (goal is null) return;
            // The id is set only after a goal was fetched; if the fetch fails, the earlier id
            // stays.
            _editingGoalId = goal.Id;
            GoalTitle = goal.Title;
            GoalDescription = goal.Description;
            GoalCategory = goal.Category;
            GoalPriority = goal.Priority;
            // The due date becomes midnight of that day, and a null due date stays null.
            GoalDueDate = goal.DueDate?.ToDateTime(TimeOnly.MinValue);
            GoalProgress = goal.Progress;
            GoalStatus = goal.Status;
            IsEditGoalOpen = true;
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    [RelayCommand]
    private void CloseEditGoal() => IsEditGoalOpen = false;

    [RelayCommand]
    private async Task UpdateGoalAsync()
    {
        if (_editingGoalId is not { } id) return;
        await SaveGoalAsync(() => _performanceService.UpdateGoalAsync(id, new UpdatePerformanceGoalDto
        {
            Title = GoalTitle.Trim(),
            Description = string.IsNullOrWhiteSpace(GoalDescription) ? null : GoalDescription.Trim(),
            Category = GoalCategory,
            Priority = GoalPriority,
            DueDate = DateOnly.FromDateTime(GoalDueDate ?? DateTime.Today),
            Progress = GoalProgress,
            Status = GoalStatus
        }));
    }

    [RelayCommand]
    private async Task UpdateGoalProgressAsync()
    {
        if (_editingGoalId is not { } id) return;
        // Only the progress value is sent; the other edited fields are not.
        await SaveGoalAsync(() => _performanceService.UpdateGoalProgressAsync(id, new UpdateGoalProgressDto { Progress = GoalProgress }));
    }

    [RelayCommand]
    private async Task DeleteGoalAsync(PerformanceGoalListDto? row)
    {
        if (row is null) return;
        // The resource format string receives the goal title, and any answer other than Yes stops
        // here.
        if (MessageBox.Show(string.Format(Res("Perf_DeleteGoalConfirmFmt"), row.Title), Res("Perf_DeleteGoal"),
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        try
        {
            // The row is removed locally only when the server reports true; the list is not
            // reloaded.
            if (await _performanceService.DeleteGoalAsync(row.Id)) Goals.Remove(row);
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    private async Task SaveGoalAsync(Func<Task<PerformanceGoalDto?>> save)
    {
        try
        {
            if (await save() is null) return;
            // Both dialogs close because this helper serves create, full update and progress
            // update alike.
            IsCreateGoalOpen = false;
            IsEditGoalOpen = false;
            _notifications.ShowSuccess(Res("Nav_Performance"), Res("Perf_GoalSaved"));
            await LoadGoalsAsync();
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TenantException)
        {
        }
    }

    private static LocalizedOption[] OptionsOf<T>(string keyPrefix) where T : struct, Enum =>
        Enum.GetValues<T>().Select(v => new LocalizedOption(v, keyPrefix + v)).ToArray();

    /// <summary>
    /// Falls back to the key when there is no current Application or the lookup yields no string.
    /// </summary>
    private static string Res(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;
}
