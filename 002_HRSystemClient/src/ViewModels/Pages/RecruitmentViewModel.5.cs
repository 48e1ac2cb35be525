using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;
using Microsoft.Extensions.DependencyInjection;

using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace HRSystem.Client.ViewModels.Pages
{
    public partial class RecruitmentViewModel : ObservableObject, IRefreshable
    {
        // ════════════════════════════════════════════════════════════════════
        // TAB_CANDIDATES – search, filter, paginate, detail panel
        // ════════════════════════════════════════════════════════════════════
        [ObservableProperty] private int _candInInterview;
        [ObservableProperty] private int _candOffersSent;

        // Search / filters
        [ObservableProperty] private string _candSearchQuery = string.Empty;
        [ObservableProperty] private string _candStageFilter = "All Stages";
        [ObservableProperty] private string _candDateFilter = "All Time";
        [ObservableProperty] private string _candJobFilter = "All Jobs";

        // Pagination
        [ObservableProperty] private int _candCurrentPage = 1;
        /// <summary>
        /// The toolkit raises PropertyChanged for CanGoNextCandPage and CanGoPrevCandPage only when
        /// this value actually changes, so bound paging buttons re-check themselves. Always set it
        /// through the generated property, because writing the field directly skips these
        /// notifications.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGoNextCandPage))]
        [NotifyPropertyChangedFor(nameof(CanGoPrevCandPage))]
        private int _candTotalPages = 1;
        /// <summary>
        /// Shown as-is until the first page of candidates is loaded.
        /// </summary>
        [ObservableProperty] private string _candPaginationInfo = "Showing 0 of 0 candidates";

        // Detail panel
        [ObservableProperty] private bool _isCandidateDetailOpen;
        /// <summary>
        /// Null whenever no candidate is selected for the detail panel.
        /// </summary>
        [ObservableProperty] private CandidateRecord? _selectedCandidate;
        [ObservableProperty] private string _newRecruiterNote = string.Empty;

        // ════════════════════════════════════════════════════════════════════
        // TAB_PIPELINE
        // ════════════════════════════════════════════════════════════════════
        [ObservableProperty] private bool _isPipelineProfileOpen;
        [ObservableProperty] private PipelineCandidateCard? _selectedPipelineCard;
        [ObservableProperty] private string _pipelineSearchText = string.Empty;
        /// <summary>
        /// Unlike the other filter strings, this one is nullable, so any code reading it has to
        /// handle null.
        /// </summary>
        [ObservableProperty] private string? _pipelineStageFilter = "All Stages";
        // Move-to-stage modal
        [ObservableProperty] private bool _isMoveStageModalOpen;
        [ObservableProperty] private PipelineCandidateCard? _moveStageCandidate;
        /// <summary>
        /// The modal opens with "Interview" as its preselected target stage.
        /// </summary>
        [ObservableProperty] private string _moveStageTargetStage = "Interview";
        [ObservableProperty] private string _moveStageNotes = string.Empty;
        [ObservableProperty] private bool _moveStageNotifyCandidate;

        /// <summary>
        /// Stays null until an interviewer is picked in the move-stage modal.
        /// </summary>
        [ObservableProperty] private HRSystem.Application.DTOs.EmployeeSelectDto? _moveStagePickedInterviewerEmployee;

        // ════════════════════════════════════════════════════════════════════
        // TAB_INTERVIEWS
        // ════════════════════════════════════════════════════════════════════
        [ObservableProperty] private string _intSearchText = string.Empty;
        [ObservableProperty] private string _intStatusFilter = "All Statuses";
        [ObservableProperty] private string _intTypeFilter = "All Types";
        [ObservableProperty] private string _intJobFilter = "All Jobs";
        [ObservableProperty] private int _intCurrentPage = 1;
        /// <summary>
        /// Same rule as the candidate pager. The notifications reach CanGoNextIntPage and
        /// CanGoPrevIntPage only through the generated property setter.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGoNextIntPage))]
        [NotifyPropertyChangedFor(nameof(CanGoPrevIntPage))]
        private int _intTotalPages = 1;
        [ObservableProperty] private string _intPaginationInfo = "Showing 0 of 0 interviews";

        // Schedule Interview Modal
        [ObservableProperty] private bool _isScheduleInterviewOpen;
        [ObservableProperty] private ScheduleApplicationOption? _schedSelectedApplication;
        [ObservableProperty] private string _schedInterviewTitle = string.Empty;
        [ObservableProperty] private string _schedInterviewType = "Onsite";
    }
}
