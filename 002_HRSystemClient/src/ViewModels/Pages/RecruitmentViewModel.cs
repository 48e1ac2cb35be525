using System.Collections.ObjectModel;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Client.Localization;
using HRSystem.Client.Services;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Windows;

namespace HRSystem.Client.ViewModels.Pages
{
    public partial class RecruitmentViewModel : ObservableObject, IRefreshable
    {
        /// <summary>Backend status key for the interview filter (not localized).</summary>
        private string _intStatusKey = "";
        /// <summary>Backend interview type key for the interview filter (not localized).</summary>
        private string _intTypeKey = "";
        /// <summary>Backend job key for the interview filter (not localized).</summary>
        private string _intJobKey = "All";

        private string _candStageKey = "All";
        private string _candDateKey = "All";
        private string _candJobKey = "All";
        /// <summary>
        /// Empty means no stage filter on the pipeline board.
        /// </summary>
        private string _pipelineStageKey = "";
        private List<DepartmentSelectDto> _departmentOptions = new();
        private bool _isInitializing = true;
        /// <summary>
        /// Pairs of job id and title for pickers, rebuilt on every reference data load.
        /// </summary>
        private readonly List<(Guid Id, string Title)> _jobOpeningPickList = new();

        public RecruitmentViewModel(
            IRecruitmentService recruitmentService,
            IEmployeeService employeeService,
            IFileUploadService fileUploadService)
        {
            _recruitmentService = recruitmentService;
            _employeeService = employeeService;
            _fileUploadService = fileUploadService;

            _totalJobsChange = "";

            _activeOpeningsLabel = L("Rc_ActiveOpeningsLabel");
            _intStatusFilter = L("Rc_FilterAllStatuses");
            _intTypeFilter = L("Rc_FilterAllTypes");
            _intJobFilter = L("Rc_FilterAllJobs");
            _closedPositionsChange = "";
            _candStageFilter = L("Rc_FilterAll");
            _candDateFilter = L("Rc_FilterAll");
            _candJobFilter = L("Rc_FilterAll");

            // In each list, the first entry is the "all" choice. The candidate stage list and the
            // pipeline stage list hold different sets of stages.
            RebuildOptions(IntStatusOptions, [L("Rc_FilterAllStatuses"), L("Rc_FilterScheduled"), L("Rc_FilterCompleted"), L("Rc_FilterCancelled")]);
            RebuildOptions(IntTypeOptions, [L("Rc_FilterAllTypes"), L("Rc_FilterOnline"), L("Rc_FilterOnSite")]);
            RebuildOptions(PipelineStageFilterOptions, [L("Rc_FilterAllStages"), L("Rc_FilterApplied"), L("Rc_FilterScreening"), L("Rc_FilterTechnicalInterview"), L("Rc_FilterHRInterview")]);
            RebuildOptions(StageOptions, [L("Rc_FilterAll"), L("Rc_FilterApplied"), L("Rc_FilterScreening"), L("Rc_FilterInterview"), L("Rc_FilterOffer"), L("Rc_FilterHired")]);
            RebuildOptions(CandDateOptions, [L("Rc_FilterAll"), L("Rc_FilterLast7Days"), L("Rc_FilterLast30Days"), L("Rc_FilterLast90Days")]);

            // The constructor starts loading without awaiting it and returns at once.
            // IsInitializing stays true until the whole load sequence has finished or failed.
            InitializeAsync();
        }

        /// <summary>
        /// A refresh reruns the full sequence, including the time slots and every filter and picker
        /// list, not just the grids.
        /// </summary>
        public async Task RefreshAsync() => await InitializeAsync();

        private async Task InitializeAsync()
        {
            // The order matters. LoadDashboardAsync sets ActiveOpeningsCount, which
            // LoadJobOpeningsAsync then uses to work out ClosedPositionsCount. The first exception
            // skips every later load, and those sections keep whatever they showed before.
            try
            {
                BuildTimeSlots();
                await LoadReferenceDataAsync();
                await LoadDashboardAsync();
                await LoadJobOpeningsAsync();
                await LoadCandidateStatsAsync();
                await LoadCandidatesAsync();
                await LoadPipelineAsync();
                await LoadInterviewsAsync();
                await LoadHiredMetricsAsync();
                await LoadHiredAsync();
            }
            catch
            {
                // Network/API errors should not crash the shell.
            }
            finally
            {
                // Runs on success and on failure, so the busy state is always cleared once the
                // sequence ends.
                IsInitializing = false;
            }
        }

        private async Task LoadReferenceDataAsync()
        {
            var deps = await _employeeService.GetDepartmentsForSelectAsync();
            // A null response is treated as an empty list, so the loop below and later lookups
            // never see null.
            _departmentOptions = deps ?? new List<DepartmentSelectDto>();
            DepartmentOptions.Clear();
            foreach (var d in _departmentOptions)
                DepartmentOptions.Add(d.Name);
            // Picks the first department only when none is chosen yet, so a refresh keeps the
            // user's selection.
            if (DepartmentOptions.Count > 0 && string.IsNullOrWhiteSpace(NewJobDepartment))
                NewJobDepartment = DepartmentOptions[0];

            var employees = await _employeeService.GetEmployeesForSelectAsync();
            AvailableInterviewerEmployees.Clear();
            if (employees != null)
            {
                foreach (var e in employees)
                    AvailableInterviewerEmployees.Add(e);
            }

            var titles = await _recruitmentService.GetOpenJobTitlesAsync();
            CandJobOptions.Clear();
            // The "all" entry goes first in the filter lists. The scheduling list gets no such
            // entry, because an interview needs a real job title.
            CandJobOptions.Add(L("Rc_FilterAll"));
            SchedJobTitleOptions.Clear();
            IntJobOptions.Clear();
            IntJobOptions.Add(L("Rc_FilterAllJobs"));
            if (titles != null)
            {
                foreach (var t in titles)
                {
                    CandJobOptions.Add(t);
                    SchedJobTitleOptions.Add(t);
                    IntJobOptions.Add(t);
                }
            }

            _jobOpeningPickList.Clear();
            // The pick list holds only what page 1 returns with a page size of 200. Any opening
            // beyond that never appears in it.
            var open = await _recruitmentService.GetJobOpeningsAsync(1, 200);
            if (open?.Items != null)
            {
                foreach (var j in open.Items)
                    _jobOpeningPickList.Add((j.Id, j.Title));
            }
        }

        private async Task LoadDashboardAsync()
        {
            var d = await _recruitmentService.GetDashboardAsync();
            if (d == null)
                return;

            OpenJobsCount = d.OpenJobsCount;
            TotalApplicantsCount = d.TotalApplicantsCount;
            ScheduledInterviewsCount = d.ScheduledInterviewsCount;
            NewHiresCount = d.NewHiresCount;

            PipelineStages.Clear();
            foreach (var ps in d.PipelineStages)
                PipelineStages.Add(new PipelineStageItem(ps.Name, ps.Count, ps.IsActive, ps.Color));

            ActiveJobs.Clear();
            foreach (var aj in d.ActiveJobs)
                ActiveJobs.Add(new ActiveJobItem(aj.Title, aj.Department, aj.Applicants, aj.DaysOpen, aj.Status));

            UpcomingInterviews.Clear();
            foreach (var ui in d.UpcomingInterviews)
                UpcomingInterviews.Add(new UpcomingInterviewItem(ui.Name, ui.Role, ui.Time, ui.AvatarColor, ui.Initials));

            ActiveOpeningsCount = d.OpenJobsCount;
        }

        private async Task LoadJobOpeningsAsync()
        {
            var r = await _recruitmentService.GetJobOpeningsAsync(JobsCurrentPage, PageSize);
            if (r == null)
                return;

            _jobsTotalCount = r.TotalCount;
            TotalJobsCount = r.TotalCount;
            // Closed positions are the total minus the dashboard's open count, floored at zero.
            // For example, 12 total and 9 open give 3.
            ClosedPositionsCount = Math.Max(0, TotalJobsCount - ActiveOpeningsCount);
            // Page count rounds up and is at least 1. With 45 items and a page size of 10 there
            // are 5 pages; with 0 items there is still 1, so the page number never drops to 0.
            JobsTotalPages = Math.Max(1, (int)Math.Ceiling(r.TotalCount / (double)PageSize));

            // Pulls the page number back into range when the total has shrunk, for example after a
            // filter change.
            if (JobsCurrentPage > JobsTotalPages)
                JobsCurrentPage = JobsTotalPages;

            DisplayedJobOpenings.Clear();
            foreach (var j in r.Items)
                DisplayedJobOpenings.Add(MapJobOpening(j));

            // Range text for the label. On page 3 with a page size of 10 and 25 items, this shows
            // 21 to 25 of 25.
            var from = (JobsCurrentPage - 1) * PageSize;
            var to = Math.Min(from + PageSize, _jobsTotalCount);
            JobsPaginationInfo = string.Format(
                L("Rc_PaginationShowing"),
                from + 1,
                to,
                _jobsTotalCount,
                L("Rc_UnitJobs"));
            // The paging flags depend on values set here, including a plain field, so change
            // notifications are raised by hand.
            OnPropertyChanged(nameof(CanGoNextJobsPage));
            OnPropertyChanged(nameof(CanGoPrevJobsPage));
            BuildJobsPageItems();
        }

        private async Task LoadCandidateStatsAsync()
        {
            var s = await _recruitmentService.GetCandidateStatsAsync();
            if (s == null)
                return;
            CandTotalApplicants = s.TotalApplicants;
            CandNewToday = s.NewToday;
            CandInInterview = s.InInterview;
            CandOffersSent = s.OffersSent;
        }

        private async Task LoadCandidatesAsync()
        {
            var filter = new RecruitmentCandidateFilterDto
            {
                Page = CandCurrentPage,
                PageSize = PageSize,
                Search = string.IsNullOrWhiteSpace(CandSearchQuery) ? null : CandSearchQuery.Trim(),
                Stage = _candStageKey,
                DateRange = _candDateKey,
                JobTitle = _candJobKey,
            };

            var r = await _recruitmentService.GetCandidatesAsync(filter);
            if (r == null)
                return;

            _candTotalCount = r.TotalCount;
            CandTotalPages = Math.Max(1, (int)Math.Ceiling(r.TotalCount / (double)PageSize));
            if (CandCurrentPage > CandTotalPages)
                CandCurrentPage = CandTotalPages;

            DisplayedCandidates.Clear();
            foreach (var c in r.Items)
                DisplayedCandidates.Add(MapCandidateList(c));

            CandPaginationInfo = string.Format(L("Rc_PaginationPage"), CandCurrentPage, CandTotalPages);
            OnPropertyChanged(nameof(CanGoNextCandPage));
            OnPropertyChanged(nameof(CanGoPrevCandPage));
            BuildCandPageItems();
        }

        private async Task LoadPipelineAsync()
        {
            var search = string.IsNullOrWhiteSpace(PipelineSearchText) ? null : PipelineSearchText.Trim();
            // An empty stage key is sent as null, meaning no stage filter. Whitespace-only search
            // text is also sent as null.
            var stage = string.IsNullOrEmpty(_pipelineStageKey) ? null : _pipelineStageKey;
            var cols = await _recruitmentService.GetPipelineAsync(search, stage);
            if (cols == null)
                return;

            PipelineColumns.Clear();
            foreach (var col in cols)
            {
                var cards = new ObservableCollection<PipelineCandidateCard>();
                foreach (var c in col.Cards)
                {
                    cards.Add(new PipelineCandidateCard
                    {
                        Id = c.ApplicationId,
                        Name = c.Name,
                        Job = c.JobTitle,
                        Rating = c.Rating,
                        Initials = c.Initials,
                        AvatarColor = c.AvatarColor,
                        CurrentStage = c.CurrentStageLabel,
                        CurrentStageKey = col.StageKey,
                        Email = c.Email ?? "",
                        TimeAgo = string.IsNullOrWhiteSpace(c.Subtitle) ? "—" : c.Subtitle,
                    });
                }

                // Keys are matched exactly and are case-sensitive. Any key not listed, including a
                // new backend stage, gets the fallback colour instead of an error.
                var color = StageHeaderColor(col.StageKey);
                PipelineColumns.Add(new PipelineBoardColumn(col.StageKey, StageKeyToLocalizedLabel(col.StageKey), color, cards));
            }
        }

        private static string StageHeaderColor(string stageKey) =>
            stageKey switch
            {
                "Applied" => "#64748B",
                "Screening" => "#F59E0B",
                "Technical" => "#3B82F6",
                "HrInterview" => "#8B5CF6",
                "Offer" => "#22C55E",
                _ => "#94A3B8",
            };

        private async Task LoadInterviewsAsync()
        {
            // An empty status key becomes "All". Any type key other than "OnSite" or "Online",
            // including the empty default, is also sent as "All".
            var status = string.IsNullOrEmpty(_intStatusKey) ? "All" : _intStatusKey;
            var it = _intTypeKey;
            var type = it switch
            {
                "OnSite" => "OnSite",
                "Online" => "Online",
                _ => "All",
            };
            var job = _intJobKey;

            var filter = new RecruitmentInterviewFilterDto
            {
                Page = IntCurrentPage,
                PageSize = PageSize,
                Search = string.IsNullOrWhiteSpace(IntSearchText) ? null : IntSearchText.Trim(),
                Status = status,
                InterviewType = type,
                JobTitle = job,
            };

            var r = await _recruitmentService.GetInterviewsAsync(filter);
            if (r == null)
                return;

            _intTotalCount = r.TotalCount;
            IntTotalPages = Math.Max(1, (int)Math.Ceiling(r.TotalCount / (double)PageSize));
            if (IntCurrentPage > IntTotalPages)
                IntCurrentPage = IntTotalPages;

            DisplayedInterviews.Clear();
            foreach (var row in r.Items)
                DisplayedInterviews.Add(MapInterviewRow(row));

            var from = (IntCurrentPage - 1) * PageSize;
            var to = Math.Min(from + PageSize, _intTotalCount);
            IntPaginationInfo = string.Format(
                L("Rc_PaginationShowing"),
                from + 1,
                to,
                _intTotalCount,
                L("Rc_UnitInterviews"));
            OnPropertyChanged(nameof(CanGoNextIntPage));
            OnPropertyChanged(nameof(CanGoPrevIntPage));
            BuildIntPageItems();
        }

        private async Task LoadHiredMetricsAsync()
        {
            var m = await _recruitmentService.GetHiredMetricsAsync();
            if (m == null)
                return;
            HiredTotalCount = m.TotalHiredThisMonth;
            HiredPendingOnboarding = m.PendingOnboarding;
            // The percentage is shown exactly as the service returns it, with no rounding here.
            HiredConvertedPercent = $"{m.ConvertedToHrPercent}%";
        }

        private async Task LoadHiredAsync()
        {
            // The hired grid is always loaded without a search or any filter, and only the page
            // number changes.
            var filter = new RecruitmentHiredFilterDto
            {
                Page = HiredCurrentPage,
                PageSize = PageSize,
                Search = null,
                OnboardingStatus = "All",
                JobTitle = "All",
                DateRange = "All",
            };

            var r = await _recruitmentService.GetHiredAsync(filter);
            if (r == null)
                return;

            _hiredPagedTotalCount = r.TotalCount;
            HiredTotalPages = Math.Max(1, (int)Math.Ceiling(r.TotalCount / (double)PageSize));
            if (HiredCurrentPage > HiredTotalPages)
                HiredCurrentPage = HiredTotalPages;

            DisplayedHiredCandidates.Clear();
            foreach (var row in r.Items)
                DisplayedHiredCandidates.Add(MapHiredRow(row));

            var from = (HiredCurrentPage - 1) * PageSize;
            var to = Math.Min(from + PageSize, _hiredPagedTotalCount);
            HiredPaginationInfo = string.Format(
                L("Rc_PaginationShowing"),
                from + 1,
                to,
                _hiredPagedTotalCount,
                L("Rc_UnitCandidates"));
            OnPropertyChanged(nameof(CanGoNextHiredPage));
            OnPropertyChanged(nameof(CanGoPrevHiredPage));
            BuildHiredPageItems();
        }

        private static JobOpeningRecord MapJobOpening(JobOpeningListDto j) =>
            new()
            {
                Id = j.Id,
                Title = j.Title,
                Department = j.Department,
                Position = j.Position,
                Location = j.Location,
                Vacancies = j.Vacancies,
                Applicants = j.Applicants,
                Status = j.Status,
                DaysOpen = j.DaysOpen,
                PostedDate = j.PostedDate,
            };

        /// <summary>
        /// List rows carry no profile data, so the profile fields get empty values instead of null.
        /// The full profile comes from MapCandidateDetail.
        /// </summary>
        private static CandidateRecord MapCandidateList(RecruitmentCandidateListDto c) =>
            new()
            {
                Id = c.Id,
                Name = c.Name,
                Email = c.Email,
                AppliedJob = c.AppliedJob,
                CurrentStage = c.CurrentStageLabel,
                AppliedDate = c.AppliedDate,
                Rating = c.Rating,
                Initials = c.Initials,
                AvatarColor = c.AvatarColor,
                Summary = "",
                Skills = new List<string>(),
                Experience = new List<ExperienceEntry>(),
                Phone = "",
                Location = "",
                LinkedIn = "",
            };

        private static CandidateRecord MapCandidateDetail(RecruitmentCandidateDetailDto d)
        {
            var history = new List<InterviewHistoryItem>();
            if (d.InterviewHistory != null)
            {
                foreach (var h in d.InterviewHistory)
                {
                    // Only the first interviewer is shown. With no interviewers, the name is "—"
                    // and the initials are "?".
                    var inv = h.Interviewers.FirstOrDefault();
                    // A missing rating counts as 0.
                    var rating = (double)(h.InterviewerRating ?? 0m);
                    history.Add(new InterviewHistoryItem
                    {
                        InterviewType = h.InterviewTypeLabel,
                        ReviewerName = inv?.DisplayName ?? "—",
                        ReviewerInitials = inv != null ? InitialsFromName(inv.DisplayName) : "?",
                        ReviewerAvatarColor = "#3B82F6",
                        ReviewDate = h.ScheduledStartUtc.ToLocalTime(),
                        Rating = rating,
                        Feedback = h.InterviewerFeedback ?? string.Empty,
                    });
                }
            }

            // "—" appears only when both bounds are missing. A single missing bound shows its own
            // dash; for example, a minimum of 50000 with no maximum shows "50,000 – —" in current
            // culture formatting.
            var salary = d.ExpectedSalaryMin ?? d.ExpectedSalaryMax;
            var salaryStr = salary == null
                ? "—"
                : $"{d.ExpectedSalaryMin?.ToString("N0") ?? "—"} – {d.ExpectedSalaryMax?.ToString("N0") ?? "—"}";

            return new CandidateRecord
            {
                Id = d.Id,
                Name = d.Name,
                Email = d.Email,
                AppliedJob = d.AppliedJob,
                CurrentStage = d.CurrentStageLabel,
                AppliedDate = d.AppliedDate,
                Rating = d.Rating,
                Initials = d.Initials,
                AvatarColor = d.AvatarColor,
                Summary = d.Summary,
                Skills = d.Skills?.ToList() ?? new List<string>(),
                Experience = d.Experience?.Select(e => new ExperienceEntry(e.Title, e.Company, e.Location, e.Period, e.Bullets.ToList())).ToList()
                              ?? new List<ExperienceEntry>(),
                Phone = d.Phone,
                Location = d.Location,
                LinkedIn = d.LinkedIn,
                Source = string.IsNullOrWhiteSpace(d.ApplicationSource) ? "—" : d.ApplicationSource,
                ExpectedSalary = salaryStr,
                ResumeFileName = string.IsNullOrWhiteSpace(d.CvUrl) ? "No CV linked" : d.CvUrl,
                InterviewHistory = history,
            };
        }
    }
}
