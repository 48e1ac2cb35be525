using System.Net.Http;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Client.Services;
using HRSystem.Client.Services.Toast;


namespace HRSystem.Client.ViewModels.Pages;

public partial class RecruitmentViewModel : ObservableObject, IRefreshable
{
    /// <summary>
    /// Spaced and compact spellings of the same stage map to one label. Any other key is shown
    /// exactly as it arrives rather than being dropped.
    /// </summary>
    private static string StageKeyToLocalizedLabel(string key) => key switch
    {
        "Applied"            => L("Rc_FilterApplied"),
        "Screening"          => L("Rc_FilterScreening"),
        "Technical Interview" => L("Rc_FilterTechnicalInterview"),
        "Technical"          => L("Rc_FilterTechnicalInterview"),
        "HR Interview"       => L("Rc_FilterHRInterview"),
        "HrInterview"        => L("Rc_FilterHRInterview"),
        _                    => key
    };

    /// <summary>
    /// Starts true, so the page counts as initializing until something clears it.
    /// </summary>
    [ObservableProperty] private bool _isInitializing = true;

    /// <summary>
    /// Each change re-raises every tab flag, both headings and the three action-button
    /// visibilities, so the view switches them together. Starts at index 1, not 0.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDashboardTab))]
    [NotifyPropertyChangedFor(nameof(IsJobOpeningTab))]
    [NotifyPropertyChangedFor(nameof(IsCandidatesTab))]
    [NotifyPropertyChangedFor(nameof(IsPipelineTab))]
    [NotifyPropertyChangedFor(nameof(IsInterviewMgmtTab))]
    [NotifyPropertyChangedFor(nameof(IsHiredTab))]
    [NotifyPropertyChangedFor(nameof(TabTitle))]
    [NotifyPropertyChangedFor(nameof(TabSubtitle))]
    [NotifyPropertyChangedFor(nameof(ShowPostJobButton))]
    [NotifyPropertyChangedFor(nameof(ShowAddCandidateButton))]
    [NotifyPropertyChangedFor(nameof(ShowScheduleInterviewButton))]
    private int _selectedTabIndex = 1;

    [ObservableProperty] private int _openJobsCount;
    [ObservableProperty] private int _totalApplicantsCount;
    [ObservableProperty] private int _scheduledInterviewsCount;
    [ObservableProperty] private int _newHiresCount;
    [ObservableProperty] private int _totalJobsCount;
    [ObservableProperty] private string _totalJobsChange = "";
    [ObservableProperty] private int _activeOpeningsCount;
    [ObservableProperty] private string _activeOpeningsLabel = "";
    [ObservableProperty] private int _closedPositionsCount;
    [ObservableProperty] private string _closedPositionsChange = "";

    [ObservableProperty] private int _jobsCurrentPage = 1;

    /// <summary>
    /// Changing the page count re-raises both paging guards. It defaults to 1, so paging reads as a
    /// single page before any data loads.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNextJobsPage))]
    [NotifyPropertyChangedFor(nameof(CanGoPrevJobsPage))]
    private int _jobsTotalPages = 1;

    [ObservableProperty] private string _jobsPaginationInfo = "";
    /// <summary>
    /// The post-job form has its own fields, separate from the edit-job ones below.
    /// </summary>
    [ObservableProperty] private bool _isPostJobModalOpen = false;
    [ObservableProperty] private string _newJobTitle = "";
    [ObservableProperty] private string _newJobDepartment = "";
    [ObservableProperty] private PositionSelectDto? _newJobPosition;
    [ObservableProperty] private string _newJobLocation = "";
    [ObservableProperty] private string _newJobEmploymentType = "";
    [ObservableProperty] private int _newJobVacancies;
    [ObservableProperty] private string _newJobDescription = "";

    [ObservableProperty] private bool _isEditJobModalOpen = false;
    [ObservableProperty] private string _editJobTitle = "";
    [ObservableProperty] private string _editJobDepartment = "";
    [ObservableProperty] private PositionSelectDto? _editJobPosition;
    [ObservableProperty] private string _editJobLocation = "";
    [ObservableProperty] private int _editJobVacancies;
    [ObservableProperty] private bool _editJobIsOpen;

    [ObservableProperty] private int _candTotalApplicants;
    [ObservableProperty] private int _candNewToday;
}
