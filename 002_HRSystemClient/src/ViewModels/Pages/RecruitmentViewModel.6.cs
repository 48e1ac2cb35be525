using System;
using System.Text.Json;
using Microsoft.Win32;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Services;
using HRSystem.Client.Services.Export;
using HRSystem.Client.Services.Versioning;
using HRSystem.Client.Utils;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages
{
    public partial class RecruitmentViewModel : ObservableObject, IRefreshable
    {
        // Schedule Meeting Form
        [ObservableProperty] private string _schedMeetingLink = "";
        /// <summary>
        /// Null means no date has been picked yet.
        /// </summary>
        [ObservableProperty] private DateTime? _schedDate = null;
        /// <summary>
        /// Start and end times are kept as text, defaulting to a one-hour slot.
        /// </summary>
        [ObservableProperty] private string _schedStartTime = "09:00";
        [ObservableProperty] private string _schedEndTime = "10:00";
        [ObservableProperty] private EmployeeSelectDto? _schedInterviewerEmployee;

        [ObservableProperty] private EmployeeSelectDto? _schedPickedInterviewerEmployee;
        /// <summary>
        /// Every change to the picked interviewer, including clearing it to null, overwrites
        /// SchedInterviewerEmployee. The two stay equal unless SchedInterviewerEmployee is set
        /// directly afterwards.
        /// </summary>
        partial void OnSchedPickedInterviewerEmployeeChanged(EmployeeSelectDto? value)
        {
            SchedInterviewerEmployee = value;
        }

        [ObservableProperty] private string _schedNotes = "";

        // Complete Interview Panel
        [ObservableProperty] private bool _isCompleteInterviewOpen = false;
        [ObservableProperty] private string _completeInterviewCandidateLabel = "";
        [ObservableProperty] private string _completeFeedbackText = "";
        [ObservableProperty] private string _completeRatingText = "";

        // Hired Candidates Pagination
        [ObservableProperty] private int _hiredTotalCount = 0;
        [ObservableProperty] private int _hiredPendingOnboarding = 0;
        /// <summary>
        /// Kept preformatted with its percent sign, so the view shows it as is.
        /// </summary>
        [ObservableProperty] private string _hiredConvertedPercent = "0%";
        [ObservableProperty] private int _hiredCurrentPage = 1;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGoNextHiredPage))]
        [NotifyPropertyChangedFor(nameof(CanGoPrevHiredPage))]
        private int _hiredTotalPages = 1;
        [ObservableProperty] private string _hiredPaginationInfo = "Showing 0 of 0 candidates";

        /// <summary>
        /// CanGoNextHiredPage and CanGoPrevHiredPage depend on both the current page and the total
        /// pages. HiredTotalPages raises them through attributes, and this handler does the same
        /// for page changes, so both sources keep the buttons current.
        /// </summary>
        partial void OnHiredCurrentPageChanged(int value)
        {
            OnPropertyChanged(nameof(CanGoNextHiredPage));
            OnPropertyChanged(nameof(CanGoPrevHiredPage));
        }

        // ADD CANDIDATE FORM
        [ObservableProperty] private bool _isAddCandidateOpen = false;
        [ObservableProperty] private bool _isAddingCandidate = false;
        [ObservableProperty] private string _newCandName = "";
        [ObservableProperty] private string _newCandEmail = "";
        [ObservableProperty] private string _newCandPhone = "";
        [ObservableProperty] private string _newCandJob = "";
        [ObservableProperty] private string _newCandNotes = "";
        [ObservableProperty]
        private string _newCandSource = "LinkedIn";
        [ObservableProperty] private string _newCandCurrentCompany = "";
        [ObservableProperty] private string _newCandLinkedIn = "";
        /// <summary>
        /// Salary bounds are text, so an empty field stays distinct from zero.
        /// </summary>
        [ObservableProperty] private string _newCandSalaryMin = "";
        [ObservableProperty] private string _newCandSalaryMax = "";
        [ObservableProperty] private string _newCandCvLink = "";
        
        // Skill Tags
        [ObservableProperty]
        private string _newCandSkillInput = "";

        // WORK EXPERIENCE INPUT
        [ObservableProperty] private string _newExpTitle = "";
        [ObservableProperty] private string _newExpCompany = "";
    }
}
