using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Client.Services;
using HRSystem.Client.Services.Contracts;
using HRSystem.Client.ViewModels.Base;
using System.Linq;
using System.Windows;
using System.Windows.Media.Effects;

namespace HRSystem.Client.ViewModels.Pages
{
    public partial class RecruitmentViewModel : ObservableObject, IRefreshable
    {
        [ObservableProperty]
        private string _newExpPeriod;

        partial void OnJobsCurrentPageChanged(int value)
        {
            // The load is started without awaiting, so this returns before the data arrives.
            _ = LoadJobOpeningsAsync();
        }

        partial void OnNewJobDepartmentChanged(string value)
        {
            // While _suppressJobPositionReload is set, a department change leaves the position
            // list as it is.
            if (!_suppressJobPositionReload)
            {
                _ = LoadNewJobPositionsAsync(value);
            }
        }

        partial void OnNewJobPositionChanged(PositionSelectDto value)
        {
            // Clearing the position keeps the title already typed.
            if (value != null)
            {
                NewJobTitle = value.Title;
            }
        }

        partial void OnEditJobDepartmentChanged(string value)
        {
            if (!_suppressJobPositionReload)
            {
                _ = LoadEditJobPositionsAsync(value);
            }
        }

        partial void OnEditJobPositionChanged(PositionSelectDto value)
        {
            if (value != null)
            {
                EditJobTitle = value.Title;
            }
        }

        partial void OnCandSearchQueryChanged(string value)
        {
            // A new search always starts from the first page.
            CandCurrentPage = 1;
            _ = LoadCandidatesAsync();
        }

        partial void OnCandStageFilterChanged(string value)
        {
            // While localized option lists are being refreshed, the shown text changes but the
            // stored key is kept and no reload is started.
            if (_refreshingLocalized) return;
            int index = StageOptions.IndexOf(value);
            // Options and keys are matched by position, so StageOptions and s_candStageKeys must
            // stay in the same order; an unknown or null text, or an index past the key array,
            // falls back to "All".
            _candStageKey = index >= 0 && index < s_candStageKeys.Length ? s_candStageKeys[index] : "All";
            CandCurrentPage = 1;
            _ = LoadCandidatesAsync();
        }

        partial void OnCandDateFilterChanged(string value)
        {
            if (_refreshingLocalized) return;
            int index = CandDateOptions.IndexOf(value);
            _candDateKey = index >= 0 && index < s_candDateKeys.Length ? s_candDateKeys[index] : "All";
            CandCurrentPage = 1;
            _ = LoadCandidatesAsync();
        }

        partial void OnCandJobFilterChanged(string value)
        {
            if (_refreshingLocalized) return;
            // The first job option stands for "All"; any other text is used as the job key itself.
            _candJobKey = CandJobOptions.Count > 0 && value == CandJobOptions[0] ? "All" : value;
            CandCurrentPage = 1;
            _ = LoadCandidatesAsync();
        }

        partial void OnCandCurrentPageChanged(int value)
        {
            _ = LoadCandidatesAsync();
        }

        partial void OnPipelineSearchTextChanged(string value)
        {
            _ = LoadPipelineAsync();
        }

        partial void OnPipelineStageFilterChanged(string value)
        {
            if (_refreshingLocalized) return;
            int index = value == null ? 0 : PipelineStageFilterOptions.IndexOf(value);
            // Index 0 and unknown text both map to an empty key, which here means no stage filter
            // rather than "All".
            _pipelineStageKey = index > 0 && index < s_pipelineKeys.Length ? s_pipelineKeys[index] : "";
            _ = LoadPipelineAsync();
        }

        partial void OnMoveStagePickedInterviewerEmployeeChanged(EmployeeSelectDto value)
        {
            if (value == null) return;
            // Interviewers are unique by EmployeeId; a repeat pick is dropped and the picker is
            // still cleared.
            if (MoveStageInterviewers.Any(x => x.EmployeeId == value.Id))
            {
                MoveStagePickedInterviewerEmployee = null;
                OnPropertyChanged(nameof(MoveStagePickedInterviewerEmployee));
                return;
            }
            MoveStageInterviewers.Add(new InterviewerEmployeePick(value.Id, value.FullName));
            // Clearing the picker re-enters this handler with null, which returns at once.
            MoveStagePickedInterviewerEmployee = null;
            OnPropertyChanged(nameof(MoveStagePickedInterviewerEmployee));
        }

        partial void OnIntSearchTextChanged(string value)
        {
            IntCurrentPage = 1;
            _ = LoadInterviewsAsync();
        }

        partial void OnIntStatusFilterChanged(string value)
        {
            if (_refreshingLocalized) return;
            int index = IntStatusOptions.IndexOf(value);
            _intStatusKey = index >= 0 && index < s_intStatusKeys.Length ? s_intStatusKeys[index] : "";
            IntCurrentPage = 1;
            _ = LoadInterviewsAsync();
        }

        partial void OnIntTypeFilterChanged(string value)
        {
            if (_refreshingLocalized) return;
            int index = IntTypeOptions.IndexOf(value);
            _intTypeKey = index >= 0 && index < s_intTypeKeys.Length ? s_intTypeKeys[index] : "";
            IntCurrentPage = 1;
            _ = LoadInterviewsAsync();
        }

        partial void OnIntJobFilterChanged(string value)
        {
            if (_refreshingLocalized) return;
            _intJobKey = IntJobOptions.Count > 0 && value == IntJobOptions[0] ? "All" : value;
            IntCurrentPage = 1;
            _ = LoadInterviewsAsync();
        }

        partial void OnIntCurrentPageChanged(int value)
        {
            _ = LoadInterviewsAsync();
        }

        partial void OnSchedPickedInterviewerEmployeeChanged(EmployeeSelectDto value)
        {
            if (value == null) return;
            if (SchedInterviewEmployeeChips.Any(x => x.EmployeeId == value.Id))
            {
                SchedPickedInterviewerEmployee = null;
                OnPropertyChanged(nameof(SchedPickedInterviewerEmployee));
                return;
            }
            SchedInterviewEmployeeChips.Add(new InterviewerEmployeePick(value.Id, value.FullName));
            SchedPickedInterviewerEmployee = null;
            OnPropertyChanged(nameof(SchedPickedInterviewerEmployee));
        }

        partial void OnHiredCurrentPageChanged(int value)
        {
            _ = LoadHiredAsync();
        }
    }
}
