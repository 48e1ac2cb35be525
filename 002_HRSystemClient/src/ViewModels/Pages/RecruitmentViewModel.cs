/*
 * Runs the recruitment page: it loads reference lists, dashboard figures and paged job openings,
 * candidates, interviews and hired rows through the recruitment and employee services, and turns
 * their DTOs into bindable records and observable collections. Each filter is held twice: as a
 * localized display string bound to the UI, and as a backend key in a private field. The generated
 * property-changed hooks map the display string to its key by index in the option lists and start
 * a reload. Changing a CurrentPage property starts the matching Load method, which clamps the page
 * and rebuilds the rows, the pagination text and the page buttons. Modal commands reset form
 * fields, call a service, report through the messenger and reload the sections they touch, while
 * RefreshLocalized rebuilds the translated lists under a flag that keeps the hooks from acting.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Application.DTOs;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>
/// The recruitment page: dashboard, job openings, candidates, pipeline, interviews and hired candidates.
/// </summary>
public partial class RecruitmentViewModel : ObservableObject, IRefreshable
{
    /// <summary>
    /// Shared by all four paged lists: it is both the page size sent to the server and the divisor
    /// in the page-count and "from/to" arithmetic.
    /// </summary>
    private const int PageSize = 10;

    private readonly IRecruitmentService _recruitmentService;
    private readonly IEmployeeService _employeeService;
    private readonly IFileUploadService _fileUploadService;

    /// <summary>
    /// The four total counts are kept in fields so RefreshLocalized can re-format the pagination
    /// text without another server call.
    /// </summary>
    private int _jobsTotalCount;
    private int _intTotalCount;
    private int _candTotalCount;
    private int _hiredPagedTotalCount;
    /// <summary>
    /// Id of the opening shown in the edit modal; OpenEditJobModalAsync sets it and
    /// SaveEditJobAsync sends the update to it.
    /// </summary>
    private Guid _editJobId;
    /// <summary>The edit form has no description field; the update sends back the one loaded, since the server replaces it.</summary>
    private string? _editJobDescription;
    /// <summary>
    /// Interview chosen in OpenCompleteInterview; Guid.Empty means none, and
    /// ConfirmCompleteInterviewAsync then returns without calling the service. It is reset to empty
    /// after a successful completion.
    /// </summary>
    private Guid _completeInterviewTargetId;
    /// <summary>
    /// Set while a department is assigned in code, so OnNewJobDepartmentChanged and
    /// OnEditJobDepartmentChanged don't start their own position load; the caller loads the
    /// positions itself right after.
    /// </summary>
    private bool _suppressJobPositionReload;
    /// <summary>
    /// True only while RefreshLocalized runs; the filter hooks return at once while it is set, so
    /// re-assigning translated display strings keeps the stored keys and starts no reloads.
    /// </summary>
    private bool _refreshingLocalized;

    /// <summary>
    /// Looks the key up in the current application's resources and returns it when it is a string;
    /// with no application, no such resource or a non-string value, the key itself comes back, so a
    /// missing translation shows the raw key.
    /// </summary>
    private static string L(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;

    /// <summary>
    /// Same lookup as L, used by the schedule-interview messages.
    /// </summary>
    private static string ResLocal(string key) => L(key);

    /// <summary>Backend status key for the interview filter (not localized).</summary>
    private string _intStatusKey = "";
    /// <summary>Backend interview type key for the interview filter (not localized).</summary>
    private string _intTypeKey = "";
    /// <summary>Backend job key for the interview filter (not localized).</summary>
    private string _intJobKey = "All";

    /// <summary>
    /// Candidate filter keys sent to the backend, where "All" means no filter; the stage and date
    /// keys come from s_candStageKeys and s_candDateKeys by index, the job key is the chosen title
    /// itself.
    /// </summary>
    private string _candStageKey = "All";
    private string _candDateKey = "All";
    private string _candJobKey = "All";
    /// <summary>
    /// Empty means no stage filter; LoadPipelineAsync sends null in that case.
    /// </summary>
    private string _pipelineStageKey = "";
    /// <summary>
    /// Departments with their ids; the UI binds only the names in DepartmentOptions, so every id
    /// lookup matches by name against this list and takes the first match.
    /// </summary>
    private List<DepartmentSelectDto> _departmentOptions = new();
    /// <summary>
    /// Id and title of up to 200 openings loaded by LoadReferenceDataAsync;
    /// ConfirmAddCandidateAsync finds the chosen job title here to get its opening id, and with
    /// duplicate titles the first entry wins.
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

        // Backing fields are assigned directly rather than through the generated properties, so
        // none of the change hooks fire and no load starts before the option lists exist.
        _totalJobsChange = "";

        _activeOpeningsLabel = L("Rc_ActiveOpeningsLabel");
        _intStatusFilter = L("Rc_FilterAllStatuses");
        _intTypeFilter = L("Rc_FilterAllTypes");
        _intJobFilter = L("Rc_FilterAllJobs");
        _closedPositionsChange = "";
        _candStageFilter = L("Rc_FilterAll");
        _candDateFilter = L("Rc_FilterAll");
        _candJobFilter = L("Rc_FilterAll");

        // Each list is built in the same order as its s_*Keys array, because the filter hooks map
        // a chosen entry to its backend key by position.
        RebuildOptions(IntStatusOptions, [L("Rc_FilterAllStatuses"), L("Rc_FilterScheduled"), L("Rc_FilterCompleted"), L("Rc_FilterCancelled")]);
        RebuildOptions(IntTypeOptions, [L("Rc_FilterAllTypes"), L("Rc_FilterOnline"), L("Rc_FilterOnSite")]);
        RebuildOptions(PipelineStageFilterOptions, [L("Rc_FilterAllStages"), L("Rc_FilterApplied"), L("Rc_FilterScreening"), L("Rc_FilterTechnicalInterview"), L("Rc_FilterHRInterview")]);
        RebuildOptions(StageOptions, [L("Rc_FilterAll"), L("Rc_FilterApplied"), L("Rc_FilterScreening"), L("Rc_FilterInterview"), L("Rc_FilterOffer"), L("Rc_FilterHired")]);
        RebuildOptions(CandDateOptions, [L("Rc_FilterAll"), L("Rc_FilterLast7Days"), L("Rc_FilterLast30Days"), L("Rc_FilterLast90Days")]);

        // Started without awaiting, so the constructor returns at once and data arrives later;
        // InitializeAsync catches its own failures and clears IsInitializing when it ends.
        InitializeAsync();
    }

    /// <summary>
    /// A refresh reruns the whole load sequence, including reference data and time slots.
    /// </summary>
    public async Task RefreshAsync() => await InitializeAsync();

    /// <summary>
    /// Loads each section one after another. Order matters: reference data fills the department and
    /// job lists the filters and forms use, and the dashboard sets ActiveOpeningsCount before
    /// LoadJobOpeningsAsync derives ClosedPositionsCount from it. Any exception skips all remaining
    /// loads.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            // Built first because it needs no server call; it is cleared and rebuilt on every
            // refresh.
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
            // Runs whether loading succeeded or failed, so the busy state never stays on.
            IsInitializing = false;
        }
    }

    /// <summary>
    /// Refills departments, interviewer employees, open job titles and the opening pick list; a
    /// null result from a service leaves the matching list empty.
    /// </summary>
    private async Task LoadReferenceDataAsync()
    {
        var deps = await _employeeService.GetDepartmentsForSelectAsync();
        _departmentOptions = deps ?? new List<DepartmentSelectDto>();
        DepartmentOptions.Clear();
        foreach (var d in _departmentOptions)
            DepartmentOptions.Add(d.Name);
        // Picks the first department only when none is chosen yet, so a refresh keeps the user's
        // choice; the assignment goes through the property and so also starts a position load.
        if (DepartmentOptions.Count > 0 && string.IsNullOrWhiteSpace(NewJobDepartment))
            NewJobDepartment = DepartmentOptions[0];

        var employees = await _employeeService.GetEmployeesForSelectAsync();
        AvailableInterviewerEmployees.Clear();
        if (employees != null)
        {
            foreach (var e in employees)
                AvailableInterviewerEmployees.Add(e);
        }

        // The open titles feed three lists. The candidate and interview job lists get a localized
        // "All" entry at index 0, which their hooks and RefreshLocalized depend on; the schedule
        // list has no such entry.
        var titles = await _recruitmentService.GetOpenJobTitlesAsync();
        CandJobOptions.Clear();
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
        // Page 1 with size 200, so the pick list holds at most 200 openings and later titles can't
        // be matched when adding a candidate.
        var open = await _recruitmentService.GetJobOpeningsAsync(1, 200);
        if (open?.Items != null)
        {
            foreach (var j in open.Items)
                _jobOpeningPickList.Add((j.Id, j.Title));
        }
    }

    /// <summary>
    /// A null dashboard returns before any assignment, so the previous figures and lists stay on
    /// screen.
    /// </summary>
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

        // ActiveOpeningsCount mirrors the dashboard's open-jobs count; LoadJobOpeningsAsync
        // subtracts it from the total to get closed positions.
        ActiveOpeningsCount = d.OpenJobsCount;
    }

    private async Task LoadJobOpeningsAsync()
    {
        // Requests the page in JobsCurrentPage; a null result leaves the table, counts and
        // pagination as they were.
        var r = await _recruitmentService.GetJobOpeningsAsync(JobsCurrentPage, PageSize);
        if (r == null)
            return;

        _jobsTotalCount = r.TotalCount;
        TotalJobsCount = r.TotalCount;
        // Closed positions are derived rather than fetched: with 25 openings in total and 18
        // active, 7 are shown as closed; Math.Max keeps the figure at zero or above.
        ClosedPositionsCount = Math.Max(0, TotalJobsCount - ActiveOpeningsCount);
        // Rounds up and never drops below one: 25 rows give 2.5, so 3 pages; 0 rows give 1 page.
        JobsTotalPages = Math.Max(1, (int)Math.Ceiling(r.TotalCount / (double)PageSize));

        // Assigning JobsCurrentPage fires OnJobsCurrentPageChanged, which starts another load for
        // the clamped page while this call goes on to fill rows from the response it already has.
        if (JobsCurrentPage > JobsTotalPages)
            JobsCurrentPage = JobsTotalPages;

        DisplayedJobOpenings.Clear();
        foreach (var j in r.Items)
            DisplayedJobOpenings.Add(MapJobOpening(j));

        // For page 3 of 25 rows, from is 20 and to is min(30, 25) = 25, so the text gets 21, 25
        // and 25 as its numbers.
        var from = (JobsCurrentPage - 1) * PageSize;
        var to = Math.Min(from + PageSize, _jobsTotalCount);
        JobsPaginationInfo = string.Format(
            L("Rc_PaginationShowing"),
            from + 1,
            to,
            _jobsTotalCount,
            L("Rc_UnitJobs"));
        // Raised by hand because JobsCurrentPage carries no NotifyPropertyChangedFor, and
        // JobsTotalPages notifies only when its own value changes.
        OnPropertyChanged(nameof(CanGoNextJobsPage));
        OnPropertyChanged(nameof(CanGoPrevJobsPage));
        BuildJobsPageItems();
    }

    private async Task LoadCandidateStatsAsync()
    {
        // A null result keeps the previous candidate counters.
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
        // Blank search text becomes null and other text is trimmed; the stage, date and job keys
        // are the backend keys, never the localized display strings.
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
        // Same page arithmetic as the job list: 11 candidates give 2 pages, 0 give 1.
        CandTotalPages = Math.Max(1, (int)Math.Ceiling(r.TotalCount / (double)PageSize));
        // Setting CandCurrentPage fires OnCandCurrentPageChanged, which starts another load for
        // the clamped page.
        if (CandCurrentPage > CandTotalPages)
            CandCurrentPage = CandTotalPages;

        DisplayedCandidates.Clear();
        foreach (var c in r.Items)
            DisplayedCandidates.Add(MapCandidateList(c));

        // The candidate list uses the page-of-pages format, unlike the three lists that show a
        // "from to of total" range.
        CandPaginationInfo = string.Format(L("Rc_PaginationPage"), CandCurrentPage, CandTotalPages);
        OnPropertyChanged(nameof(CanGoNextCandPage));
        OnPropertyChanged(nameof(CanGoPrevCandPage));
        BuildCandPageItems();
    }

    /// <summary>
    /// The pipeline is fetched unpaged, filtered by search text and stage key, and rebuilt column
    /// by column from the server's stage columns.
    /// </summary>
    private async Task LoadPipelineAsync()
    {
        var search = string.IsNullOrWhiteSpace(PipelineSearchText) ? null : PipelineSearchText.Trim();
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
                // Each card takes its column's StageKey as CurrentStageKey, which
                // OpenMoveStageModal uses to pick the next stage; a blank subtitle is shown as a
                // dash.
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

            // The header color and the localized column name both come from the backend stage key.
            var color = StageHeaderColor(col.StageKey);
            PipelineColumns.Add(new PipelineBoardColumn(col.StageKey, StageKeyToLocalizedLabel(col.StageKey), color, cards));
        }
    }

    /// <summary>
    /// Fixed color per backend stage key; any other key, "Hired" among them, gets the fallback
    /// color.
    /// </summary>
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
        // An empty status key is sent as "All".
        var status = string.IsNullOrEmpty(_intStatusKey) ? "All" : _intStatusKey;
        // Only the two known type keys pass through unchanged; the empty key or anything else
        // becomes "All".
        var type = _intTypeKey switch
        {
            "OnSite" => "OnSite",
            "Online" => "Online",
            _ => "All",
        };
        // The job key is "All" or a raw job title, as set by OnIntJobFilterChanged.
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
        // Same rounding as the other lists, with at least one page.
        IntTotalPages = Math.Max(1, (int)Math.Ceiling(r.TotalCount / (double)PageSize));
        // The clamp goes through the property, so OnIntCurrentPageChanged starts another interview
        // load.
        if (IntCurrentPage > IntTotalPages)
            IntCurrentPage = IntTotalPages;

        DisplayedInterviews.Clear();
        foreach (var row in r.Items)
            DisplayedInterviews.Add(MapInterviewRow(row));

        // Page 2 with 14 interviews gives from 10 and to 14, so the range reads 11 to 14 of 14.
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
        // A null result keeps the previous hired figures.
        var m = await _recruitmentService.GetHiredMetricsAsync();
        if (m == null)
            return;
        HiredTotalCount = m.TotalHiredThisMonth;
        HiredPendingOnboarding = m.PendingOnboarding;
        // The percentage is shown as the server sends it, with a percent sign appended.
        HiredConvertedPercent = $"{m.ConvertedToHrPercent}%";
    }

    private async Task LoadHiredAsync()
    {
        // Only the page number varies here; search, onboarding status, job and date range are
        // always sent as no filter.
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
        // Same rounding rule as the other paged lists.
        HiredTotalPages = Math.Max(1, (int)Math.Ceiling(r.TotalCount / (double)PageSize));
        // Clamping fires OnHiredCurrentPageChanged, which starts another hired load.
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

    /// <summary>
    /// Copies a list DTO field by field into the record the job table binds to.
    /// </summary>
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
    /// List rows carry no profile details, so summary, skills, experience and contact fields start
    /// empty; MapCandidateDetail fills them when a profile is opened.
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

    /// <summary>
    /// Builds the full profile record, including interview history, from the detail DTO.
    /// </summary>
    private static CandidateRecord MapCandidateDetail(RecruitmentCandidateDetailDto d)
    {
        var history = new List<InterviewHistoryItem>();
        if (d.InterviewHistory != null)
        {
            foreach (var h in d.InterviewHistory)
            {
                // Only the first interviewer of each interview is shown as reviewer; with none,
                // the name is a dash and the initials are "?".
                var inv = h.Interviewers.FirstOrDefault();
                // A missing interviewer rating becomes 0.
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

        // The range is shown when either bound exists: min 50000 with no max gives "50,000 – —"
        // (N0 uses the current culture's grouping), and both missing give a single dash.
        var salary = d.ExpectedSalaryMin ?? d.ExpectedSalaryMax;
        var salaryStr = salary == null
            ? "—"
            : $"{d.ExpectedSalaryMin?.ToString("N0") ?? "—"} – {d.ExpectedSalaryMax?.ToString("N0") ?? "—"}";

        // A blank CV URL shows the fixed text "No CV linked"; otherwise the URL itself goes into
        // ResumeFileName, and a blank source shows a dash.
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

    private static InterviewRecord MapInterviewRow(RecruitmentInterviewRowDto r)
    {
        // The date is parsed from the whole range label with the invariant culture; a label that
        // doesn't parse as one date and time falls back to today, while Time always shows the
        // label as sent.
        var date = DateTime.TryParse(r.DateTimeRangeLabel, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d
            : DateTime.Today;
        // Each interviewer's position in the list is passed with the name when building its
        // avatar.
        var interviewers = r.Interviewers
            .Select((i, idx) => InterviewRecord.MakeAvatar(i.DisplayName, idx))
            .ToList();
        return new InterviewRecord
        {
            Id = r.Id,
            CandidateName = r.CandidateName,
            CandidateInitials = InitialsFromName(r.CandidateName),
            CandidateAvatarColor = "#3B82F6",
            Job = r.JobTitle,
            Date = date,
            Time = r.DateTimeRangeLabel,
            Type = r.InterviewTypeLabel,
            Interviewers = interviewers,
            Status = r.StatusLabel,
        };
    }

    /// <summary>
    /// A missing HireDate falls back to the current UTC time, for both the hire and the start date.
    /// </summary>
    private static HiredCandidateRecord MapHiredRow(RecruitmentHiredRowDto r)
    {
        return new HiredCandidateRecord
        {
            Id = r.ApplicationId,
            Name = r.Name,
            Email = r.Email,
            Job = r.JobTitle,
            Department = r.Department,
            HireDate = r.HireDate ?? DateTime.UtcNow,
            StartDate = r.HireDate ?? DateTime.UtcNow,
            Status = r.OnboardingStatusLabel,
            OnboardingStatus = r.OnboardingStatus,
            Initials = r.Initials,
            AvatarColor = r.AvatarColor,
        };
    }

    /// <summary>
    /// Two or more words give the first letters of the first and last words, so "Ana Maria Lopez"
    /// gives "AL"; a single word gives its first two characters, so "Cher" gives "CH"; an empty
    /// name gives "?".
    /// </summary>
    private static string InitialsFromName(string name)
    {
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
            return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
        return name.Length > 0 ? name[..Math.Min(2, name.Length)].ToUpperInvariant() : "?";
    }

    /// <summary>
    /// Only "Part-time" and "Contract" are matched; "Full-time" and any other label map to
    /// FullTime.
    /// </summary>
    private static EmploymentType MapEmploymentType(string label) => label switch
    {
        "Part-time" => EmploymentType.PartTime,
        "Contract" => EmploymentType.Contract,
        _ => EmploymentType.FullTime,
    };

    /// <summary>
    /// "HR Interview" becomes "HrInterview"; other labels only lose spaces, so "Technical", "Offer"
    /// and "Hired" pass unchanged.
    /// </summary>
    private static string ToApiStage(string uiStage) =>
        uiStage == "HR Interview" ? "HrInterview" : uiStage.Replace(" ", "", StringComparison.Ordinal);

    /// <summary>
    /// "On-site" or "OnSite" in any letter case, which also covers "Onsite", gives OnSite; every
    /// other value, null included, gives Online.
    /// </summary>
    private static RecruitmentInterviewType MapScheduleInterviewType(string? label) =>
        !string.IsNullOrWhiteSpace(label) &&
        (string.Equals(label, "On-site", StringComparison.OrdinalIgnoreCase) ||
         string.Equals(label, "OnSite", StringComparison.OrdinalIgnoreCase))
            ? RecruitmentInterviewType.OnSite
            : RecruitmentInterviewType.Online;

    /// <summary>
    /// Joins a date and a time-slot label and parses them as local time; when parsing fails, 09:00
    /// on that date is used.
    /// </summary>
    private static DateTime CombineLocalDateTime(DateTime date, string timeSlot)
    {
        // The date is written with the current culture's short pattern and parsed with the same
        // culture, so "09:30 AM" on a given day becomes 9:30 local time that day.
        if (DateTime.TryParse($"{date:d} {timeSlot}", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal,
                out var combined))
            return DateTime.SpecifyKind(combined, DateTimeKind.Local);

        return date.Date.AddHours(9);
    }

    /// <summary>
    /// Tab indexes: 0 dashboard, 1 job openings, 2 candidates, 3 pipeline, 4 interviews, 5 hired.
    /// </summary>
    public bool IsDashboardTab => SelectedTabIndex == 0;
    public bool IsJobOpeningTab => SelectedTabIndex == 1;
    public bool IsCandidatesTab => SelectedTabIndex == 2;
    public bool IsPipelineTab => SelectedTabIndex == 3;
    public bool IsInterviewMgmtTab => SelectedTabIndex == 4;
    public bool IsHiredTab => SelectedTabIndex == 5;

    /// <summary>
    /// Looked up on each read, so it follows language changes once TabTitle is raised again.
    /// </summary>
    public string TabTitle => SelectedTabIndex switch
    {
        0 => L("Rc_TitleDashboard"),
        1 => L("Rc_TitleJobOpenings"),
        2 => L("Rc_TitleCandidates"),
        3 => L("Rc_TitleHiringPipeline"),
        4 => L("Rc_TitleInterviewMgmt"),
        5 => L("Rc_TitleHiredCandidates"),
        _ => L("Rc_TitleRecruitment")
    };

    /// <summary>
    /// Any unknown index gives an empty subtitle.
    /// </summary>
    public string TabSubtitle => SelectedTabIndex switch
    {
        0 => L("Rc_SubtitleDashboard"),
        1 => L("Rc_SubtitleJobOpenings"),
        2 => L("Rc_SubtitleCandidates"),
        3 => L("Rc_SubtitleHiringPipeline"),
        4 => L("Rc_SubtitleInterviewMgmt"),
        5 => L("Rc_SubtitleHiredCandidates"),
        _ => string.Empty
    };

    /// <summary>
    /// Header action buttons per tab: posting a job on tab 1, adding a candidate on the pipeline
    /// tab 3, scheduling an interview on tab 4.
    /// </summary>
    public bool ShowPostJobButton => SelectedTabIndex == 1;
    public bool ShowAddCandidateButton => SelectedTabIndex == 3;
    public bool ShowScheduleInterviewButton => SelectedTabIndex == 4;

    // ── Tab switching ────────────────────────────────────────

    [RelayCommand]
    private void SelectTab(string idx)
    {
        // The command parameter is a string; int.Parse throws on text that isn't a number.
        // Switching tabs closes the post-job, edit-job, candidate-detail, move-stage, schedule and
        // add-candidate modals.
        SelectedTabIndex = int.Parse(idx);
        IsPostJobModalOpen     = false;
        IsEditJobModalOpen     = false;
        IsCandidateDetailOpen  = false;
        IsMoveStageModalOpen   = false;
        IsScheduleInterviewOpen = false;
        IsAddCandidateOpen     = false;
    }

    // ── Active Pipeline ──────────────────────────────────────

    public ObservableCollection<PipelineStageItem> PipelineStages { get; } = [];
    public ObservableCollection<ActiveJobItem>       ActiveJobs       { get; } = [];
    public ObservableCollection<UpcomingInterviewItem> UpcomingInterviews { get; } = [];

    // ── Job Openings ─────────────────────────────────────────

    public ObservableCollection<JobOpeningRecord> DisplayedJobOpenings { get; } = [];
    public ObservableCollection<RcPageItem>        JobsPageItems        { get; } = [];

    /// <summary>
    /// Raised after each job load and whenever JobsTotalPages changes.
    /// </summary>
    public bool CanGoNextJobsPage => JobsCurrentPage < JobsTotalPages;
    public bool CanGoPrevJobsPage => JobsCurrentPage > 1;

    /// <summary>
    /// The bounds check comes before the increment; the page hook then starts the load.
    /// </summary>
    [RelayCommand] private void JobsNextPage()
    {
        if (CanGoNextJobsPage) { JobsCurrentPage++; }
    }

    [RelayCommand] private void JobsPrevPage()
    {
        if (CanGoPrevJobsPage) { JobsCurrentPage--; }
    }

    /// <summary>
    /// Null or out-of-range page numbers are ignored.
    /// </summary>
    [RelayCommand] private void JobsGoToPage(int? page)
    {
        if (page is { } p && p >= 1 && p <= JobsTotalPages) { JobsCurrentPage = p; }
    }

    /// <summary>
    /// One button per page, with the current one marked; every page is listed, with no cap or gap.
    /// </summary>
    private void BuildJobsPageItems()
    {
        JobsPageItems.Clear();
        for (var i = 1; i <= JobsTotalPages; i++)
            JobsPageItems.Add(new RcPageItem(i, i == JobsCurrentPage));
    }

    /// <summary>
    /// These labels must match the cases in MapEmploymentType, which turns them into the enum when
    /// posting.
    /// </summary>
    public List<string> EmploymentTypeOptions { get; } = ["Full-time", "Part-time", "Contract"];
    public ObservableCollection<PositionSelectDto> NewJobPositionOptions { get; } = [];

    [RelayCommand] private void SelectEmploymentType(string type) => NewJobEmploymentType = type;

    [RelayCommand]
    private async Task OpenPostJobModalAsync()
    {
        // Resets every form field before opening, so a closed and reopened modal never shows
        // earlier input.
        NewJobTitle = string.Empty;
        NewJobLocation = string.Empty;
        NewJobEmploymentType = "Full-time";
        NewJobVacancies = 1;
        NewJobDescription = string.Empty;
        NewJobPosition = null;
        // The flag stops the department hook from starting its own load; the load below is awaited
        // so positions are in place before the modal shows, even when the department didn't change
        // and no hook would fire.
        _suppressJobPositionReload = true;
        if (DepartmentOptions.Count > 0)
            NewJobDepartment = DepartmentOptions[0];
        _suppressJobPositionReload = false;
        await LoadNewJobPositionsAsync(NewJobDepartment);
        IsPostJobModalOpen = true;
    }

    [RelayCommand] private void ClosePostJobModal() => IsPostJobModalOpen = false;

    /// <summary>
    /// Clears the position and the options first; a department name not found in _departmentOptions
    /// leaves the list empty.
    /// </summary>
    private async Task LoadNewJobPositionsAsync(string departmentName)
    {
        NewJobPosition = null;
        NewJobPositionOptions.Clear();
        var dept = _departmentOptions.FirstOrDefault(d => d.Name == departmentName);
        if (dept is null)
            return;

        var positions = await _recruitmentService.GetPositionsByDepartmentAsync(dept.Id) ?? [];
        // Drops the response when the department changed during the await, so a slower reply for
        // an earlier choice can't fill the list of a newer one.
        if (NewJobDepartment != departmentName)
            return;

        foreach (var p in positions)
            NewJobPositionOptions.Add(p);
    }

    [RelayCommand]
    private async Task SubmitNewJobAsync()
    {
        // A blank title makes the command do nothing.
        if (string.IsNullOrWhiteSpace(NewJobTitle))
            return;

        try
        {
            var dept = _departmentOptions.FirstOrDefault(d => d.Name == NewJobDepartment);
            // A blank location is sent as "Remote"; the department id is null when the name isn't
            // found, and the name itself is sent as well.
            var request = new CreateJobOpeningDto(
                NewJobTitle.Trim(),
                string.IsNullOrWhiteSpace(NewJobDescription) ? null : NewJobDescription.Trim(),
                string.IsNullOrWhiteSpace(NewJobLocation) ? "Remote" : NewJobLocation.Trim(),
                MapEmploymentType(NewJobEmploymentType),
                NewJobVacancies,
                dept?.Id,
                NewJobPosition?.Id,
                NewJobDepartment);

            var created = await _recruitmentService.CreateJobOpeningAsync(request);
            // A null result leaves the modal open with its input.
            if (created is null)
                return;

            IsPostJobModalOpen = false;
            // Resetting to page 1 fires the page hook when the page changes; the explicit loads
            // then refresh the dashboard, the job title lists and the table.
            JobsCurrentPage = 1;
            await LoadDashboardAsync();
            await LoadReferenceDataAsync();
            await LoadJobOpeningsAsync();
        }
        catch (ApiException)
        {
        }
        catch (Exception ex)
        {
            // API errors are swallowed by the catch above; any other exception shows an error
            // dialog, with a generic message when it has none.
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage(
                L("Rc_PostNewJobTitle"),
                string.IsNullOrWhiteSpace(ex.Message) ? L("Err_RequestFailed") : ex.Message));
        }
    }

    // ── Edit Job Opening ─────────────────────────────────────

    public ObservableCollection<PositionSelectDto> EditJobPositionOptions { get; } = [];

    [RelayCommand]
    private async Task OpenEditJobModalAsync(JobOpeningRecord job)
    {
        // The id is kept for SaveEditJobAsync before anything else.
        _editJobId = job.Id;

        // The full opening is fetched for fields the list row lacks; the description is kept so
        // the update can send it back unchanged.
        var full = await _recruitmentService.GetJobOpeningByIdAsync(job.Id);
        _editJobDescription = full?.Description;
        if (full is not null)
        {
            _suppressJobPositionReload = true;
            // The department name comes from DepartmentName, or DepartmentDisplay when that is
            // null.
            EditJobDepartment = full.DepartmentName ?? full.DepartmentDisplay;
            _suppressJobPositionReload = false;
            await LoadEditJobPositionsAsync(EditJobDepartment);
            // The position is chosen by id from the options just loaded; with no match it stays
            // null.
            EditJobPosition = EditJobPositionOptions.FirstOrDefault(p => p.Id == full.PositionId);
            EditJobTitle      = full.Title;
            EditJobLocation   = full.Location;
            EditJobVacancies  = full.Vacancies;
            EditJobIsOpen     = full.Status == JobOpeningStatus.Open;
        }
        else
        {
            _suppressJobPositionReload = true;
            // With no server record the list row fills the form: its position is matched by title
            // and it counts as open when its status text is exactly "Open".
            EditJobDepartment = job.Department;
            _suppressJobPositionReload = false;
            await LoadEditJobPositionsAsync(EditJobDepartment);
            EditJobPosition = EditJobPositionOptions.FirstOrDefault(p => p.Title == job.Position);
            EditJobTitle      = job.Title;
            EditJobLocation   = job.Location;
            EditJobVacancies  = job.Vacancies;
            EditJobIsOpen     = job.Status == "Open";
        }

        // The modal opens in both branches, even when the fetch returned nothing.
        IsEditJobModalOpen = true;
    }

    [RelayCommand] private void CloseEditJobModal() => IsEditJobModalOpen = false;

    /// <summary>
    /// Same flow as LoadNewJobPositionsAsync, for the edit form's position list.
    /// </summary>
    private async Task LoadEditJobPositionsAsync(string departmentName)
    {
        EditJobPosition = null;
        EditJobPositionOptions.Clear();
        var dept = _departmentOptions.FirstOrDefault(d => d.Name == departmentName);
        if (dept is null)
            return;

        var positions = await _recruitmentService.GetPositionsByDepartmentAsync(dept.Id) ?? [];
        // Drops a response that arrives after the edit department changed again.
        if (EditJobDepartment != departmentName)
            return;

        foreach (var p in positions)
            EditJobPositionOptions.Add(p);
    }

    [RelayCommand]
    private async Task SaveEditJobAsync()
    {
        // The department id is found by name; the status comes from the open switch in the form.
        var dept = _departmentOptions.FirstOrDefault(d => d.Name == EditJobDepartment);
        var request = new UpdateJobOpeningDto(
            EditJobTitle, _editJobDescription, EditJobLocation, EditJobVacancies,
            EditJobIsOpen ? JobOpeningStatus.Open : JobOpeningStatus.Closed,
            dept?.Id, EditJobPosition?.Id, EditJobDepartment);

        var updated = await _recruitmentService.UpdateJobOpeningAsync(_editJobId, request);
        // A null result leaves the modal open and shows no message.
        if (updated is null) return;

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(
            NotificationKind.Success, "Job Opening Updated",
            $"\"{EditJobTitle}\" has been updated successfully.",
            null, TimeSpan.FromSeconds(4)));

        IsEditJobModalOpen = false;
        // The dashboard is reloaded as well, since open-job counts may change with the status.
        await LoadDashboardAsync();
        await LoadJobOpeningsAsync();
    }

    [RelayCommand]
    private async Task DeleteJobOpeningAsync(JobOpeningRecord job)
    {
        try
        {
            // Any exception ends the command quietly, before the toast and the reloads.
            await _recruitmentService.DeleteJobOpeningAsync(job.Id);
        }
        catch
        {
            return;
        }

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(
            NotificationKind.Success, "Job Opening Deleted",
            $"\"{job.Title}\" has been deleted successfully.",
            null, TimeSpan.FromSeconds(4)));

        await LoadDashboardAsync();
        // Reference data is reloaded because the open titles and the pick list may include the
        // deleted opening.
        await LoadReferenceDataAsync();
        await LoadJobOpeningsAsync();
    }

    // ── Candidates ───────────────────────────────────────────

    public ObservableCollection<CandidateRecord> DisplayedCandidates { get; } = [];
    public ObservableCollection<RcPageItem>      CandPageItems         { get; } = [];

    public bool   CanGoNextCandPage => CandCurrentPage < CandTotalPages;
    public bool   CanGoPrevCandPage => CandCurrentPage > 1;

    /// <summary>
    /// Moving the page starts a load through OnCandCurrentPageChanged.
    /// </summary>
    [RelayCommand] private void CandNextPage() { if (CanGoNextCandPage) { CandCurrentPage++; } }
    [RelayCommand] private void CandPrevPage() { if (CanGoPrevCandPage) { CandCurrentPage--; } }
    [RelayCommand] private void CandGoToPage(int? page)
    {
        // Null or out-of-range page numbers are ignored.
        if (page is { } p && p >= 1 && p <= CandTotalPages) { CandCurrentPage = p; }
    }
    /// <summary>
    /// One button per page, with the current one marked.
    /// </summary>
    private void BuildCandPageItems()
    {
        CandPageItems.Clear();
        for (var i = 1; i <= CandTotalPages; i++)
            CandPageItems.Add(new RcPageItem(i, i == CandCurrentPage));
    }

    /// <summary>
    /// Holds at most one entry: the whole notes text from the server, labelled "Recruiter" and
    /// stamped with the current UTC time rather than a stored time.
    /// </summary>
    public ObservableCollection<RecruiterNoteItem> RecruiterNotes { get; } = [];

    // ── Candidate detail ──────────────────────────────────────

    [RelayCommand]
    private async Task OpenCandidateDetailAsync(CandidateRecord candidate)
    {
        // A null result leaves the panel closed and the previous selection in place.
        var full = await _recruitmentService.GetCandidateAsync(candidate.Id);
        if (full is null)
            return;

        // The detail record replaces the list row, so the panel shows skills, experience and
        // interview history.
        SelectedCandidate = MapCandidateDetail(full);
        RecruiterNotes.Clear();
        if (!string.IsNullOrWhiteSpace(full.RecruiterNotes))
            RecruiterNotes.Add(new RecruiterNoteItem("Recruiter", DateTime.UtcNow, full.RecruiterNotes));
        NewRecruiterNote = string.Empty;
        IsCandidateDetailOpen = true;
    }

    [RelayCommand]
    private void CloseCandidateDetail()
    {
        // Clears the pipeline card as well, since both panels share the selection.
        IsCandidateDetailOpen = false;
        SelectedPipelineCard = null;
    }

    [RelayCommand]
    private void ClosePipelineProfile()
    {
        IsPipelineProfileOpen = false;
        SelectedPipelineCard = null;
    }

    [RelayCommand]
    private async Task OpenPipelineCardDetailAsync(PipelineCandidateCard card)
    {
        // The card is selected before the fetch, so it stays selected even when the fetch returns
        // nothing.
        SelectedPipelineCard = card;
        var full = await _recruitmentService.GetCandidateAsync(card.Id);
        if (full is null)
            return;

        SelectedCandidate = MapCandidateDetail(full);
        RecruiterNotes.Clear();
        if (!string.IsNullOrWhiteSpace(full.RecruiterNotes))
            RecruiterNotes.Add(new RecruiterNoteItem("Recruiter", DateTime.UtcNow, full.RecruiterNotes));
        NewRecruiterNote = string.Empty;
        // Opens the pipeline profile panel rather than the candidate detail panel, though both
        // show SelectedCandidate.
        IsPipelineProfileOpen = true;
    }

    [RelayCommand]
    private async Task AddRecruiterNoteAsync()
    {
        // Needs an open candidate and non-blank note text.
        if (SelectedCandidate is null || string.IsNullOrWhiteSpace(NewRecruiterNote))
            return;

        // The server keeps one notes text, so the new note is appended after a newline and the
        // whole text is sent: "Good fit" plus "Call Friday" gives "Good fit\nCall Friday".
        var request = new UpdateRecruiterNotesDto(
            RecruiterNotes.Count == 0
                ? NewRecruiterNote.Trim()
                : RecruiterNotes[0].Text + "\n" + NewRecruiterNote.Trim());

        var updated = await _recruitmentService.UpdateRecruiterNotesAsync(SelectedCandidate.Id, request);
        if (updated is null)
            return;

        // The list is rebuilt from the text the server returns, not from what was sent.
        RecruiterNotes.Clear();
        if (!string.IsNullOrWhiteSpace(updated.RecruiterNotes))
            RecruiterNotes.Add(new RecruiterNoteItem("Recruiter", DateTime.UtcNow, updated.RecruiterNotes));
        NewRecruiterNote = string.Empty;
    }

    // ── Pipeline Funnel ──────────────────────────────────────

    public ObservableCollection<PipelineBoardColumn>      PipelineColumns          { get; } = [];
    public ObservableCollection<string>                   PipelineStageFilterOptions { get; } = [];

    // Move Stage modal
    public ObservableCollection<InterviewerEmployeePick> MoveStageInterviewers { get; } = [];
    public ObservableCollection<EmployeeSelectDto> AvailableInterviewerEmployees { get; } = [];

    /// <summary>
    /// This order sets the stage progression OpenMoveStageModal steps through; ToApiStage turns the
    /// labels into backend keys.
    /// </summary>
    public List<string> PipelineStageOptions { get; } = ["Applied", "Screening", "Technical", "HR Interview", "Offer", "Hired"];

    [RelayCommand]
    private void OpenMoveStageModal(PipelineCandidateCard card)
    {
        // A null card makes the command do nothing.
        if (card is null)
            return;

        MoveStageCandidate = card;
        // Unknown stage keys count as index 0, so the suggested target becomes "Screening".
        var idx = PipelineStageKeyToOptionIndex(card.CurrentStageKey);
        if (idx < 0)
            idx = 0;

        // The suggested target is the next stage: a card in "Technical" (index 2) gets "HR
        // Interview", and one already "Hired" stays at "Hired".
        MoveStageTargetStage = idx >= PipelineStageOptions.Count - 1
            ? PipelineStageOptions[^1]
            : PipelineStageOptions[idx + 1];

        MoveStageNotes = string.Empty;
        // Notifying the candidate is on by default, and the interviewer list starts empty on each
        // open.
        MoveStageNotifyCandidate = true;
        MoveStageInterviewers.Clear();
        IsMoveStageModalOpen = true;
    }

    [RelayCommand] private void CloseMoveStageModal() => IsMoveStageModalOpen = false;

    [RelayCommand]
    private async Task ConfirmMoveStageAsync()
    {
        if (MoveStageCandidate is null)
            return;

        // An empty interviewer list is sent as null and blank notes as null.
        var request = new TransitionRecruitmentStageDto
        {
            Stage = ToApiStage(MoveStageTargetStage),
            Notes = string.IsNullOrWhiteSpace(MoveStageNotes) ? null : MoveStageNotes.Trim(),
            InterviewerEmployeeIds = MoveStageInterviewers.Count == 0
                ? null
                : MoveStageInterviewers.Select(x => x.EmployeeId).ToList(),
            SendEmailNotification = MoveStageNotifyCandidate
        };

        var result = await _recruitmentService.TransitionStageAsync(MoveStageCandidate.Id, request);
        // A null result leaves the modal open.
        if (result is null)
            return;

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(
            NotificationKind.Success, "Stage Moved",
            $"{MoveStageCandidate.Name} moved to {MoveStageTargetStage}.",
            null, TimeSpan.FromSeconds(4)));

        IsMoveStageModalOpen = false;
        // Reloads the pipeline, the candidate counters and the candidate list, but not the
        // dashboard.
        await LoadPipelineAsync();
        await LoadCandidateStatsAsync();
        await LoadCandidatesAsync();
    }

    [RelayCommand]
    private void RemoveMoveStageInterviewer(InterviewerEmployeePick pick)
    {
        // Removes a chip added through MoveStagePickedInterviewerEmployee.
        MoveStageInterviewers.Remove(pick);
    }

    // ── Interview Management ─────────────────────────────────

    public ObservableCollection<InterviewRecord> DisplayedInterviews { get; } = [];
    public ObservableCollection<string>           IntStatusOptions    { get; } = [];
    public ObservableCollection<string>           IntTypeOptions      { get; } = [];
    public ObservableCollection<string>           IntJobOptions       { get; } = [];
    public ObservableCollection<RcPageItem>       IntPageItems        { get; } = [];

    // Schedule form
    public ObservableCollection<ScheduleApplicationOption> ScheduleApplicationOptions { get; } = [];
    /// <summary>
    /// These labels must match MapScheduleInterviewType, which sends "On-site" as OnSite and the
    /// rest as Online.
    /// </summary>
    public List<string>   InterviewTypeOptions   { get; } = ["Online", "On-site"];
    public ObservableCollection<InterviewerEmployeePick> SchedInterviewEmployeeChips { get; } = [];
    public ObservableCollection<string> TimeSlots { get; } = [];
    public ObservableCollection<string> SchedJobTitleOptions { get; } = [];

    [RelayCommand]
    private void RemoveSchedInterviewer(InterviewerEmployeePick pick) => SchedInterviewEmployeeChips.Remove(pick);

    private void BuildTimeSlots()
    {
        // Yields 24 half-hour labels from "08:00 AM" through "07:30 PM".
        TimeSlots.Clear();
        for (var h = 8; h < 20; h++)
        {
            for (var m = 0; m < 60; m += 30)
            {
                // Hours after noon lose 12, so hour 15 with minute 30 gives "03:30 PM"; hour 12
                // stays 12 and is marked PM.
                var displayHour = h > 12 ? h - 12 : (h == 0 ? 12 : h);
                var period = h < 12 ? "AM" : "PM";
                TimeSlots.Add($"{displayHour:D2}:{m:D2} {period}");
            }
        }
    }

    public bool CanGoNextIntPage => IntCurrentPage < IntTotalPages;
    public bool CanGoPrevIntPage => IntCurrentPage > 1;

    /// <summary>
    /// Moving the page starts a load through OnIntCurrentPageChanged.
    /// </summary>
    [RelayCommand] private void IntNextPage() { if (CanGoNextIntPage) { IntCurrentPage++; } }
    [RelayCommand] private void IntPrevPage() { if (CanGoPrevIntPage) { IntCurrentPage--; } }
    [RelayCommand] private void IntGoToPage(int? page)
    {
        // Null or out-of-range page numbers are ignored.
        if (page is { } p && p >= 1 && p <= IntTotalPages) { IntCurrentPage = p; }
    }
    /// <summary>
    /// One button per page, with the current one marked.
    /// </summary>
    private void BuildIntPageItems()
    {
        IntPageItems.Clear();
        for (var i = 1; i <= IntTotalPages; i++)
            IntPageItems.Add(new RcPageItem(i, i == IntCurrentPage));
    }

    [RelayCommand]
    private async Task OpenScheduleInterviewAsync()
    {
        ScheduleApplicationOptions.Clear();
        // The candidate list is fetched afresh on each open: first 100 candidates in all stages,
        // dates and jobs.
        PagedResult<RecruitmentCandidateListDto>? candidatesPage = await _recruitmentService.GetCandidatesAsync(new RecruitmentCandidateFilterDto
        {
            Page = 1,
            PageSize = 100,
            Stage = "All",
            DateRange = "All",
            JobTitle = "All"
        });

        if (candidatesPage?.Items != null)
        {
            foreach (RecruitmentCandidateListDto candidate in candidatesPage.Items)
            {
                // Candidates whose stage is "Hired", in any letter case, are left out as options.
                if (string.Equals(candidate.CurrentStage, "Hired", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                ScheduleApplicationOptions.Add(new ScheduleApplicationOption
                {
                    ApplicationId = candidate.Id,
                    CandidateName = candidate.Name,
                    JobTitle = candidate.AppliedJob
                });
            }
        }

        // With no option left the modal stays closed and an error dialog explains why.
        if (ScheduleApplicationOptions.Count == 0)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage(ResLocal("Rc_ScheduleInterviewTitle"), ResLocal("Rc_NoSchedulableCandidates")));
            return;
        }

        // The first candidate is preselected.
        SchedSelectedApplication = ScheduleApplicationOptions.FirstOrDefault();
        SchedInterviewTitle = string.Empty;
        SchedInterviewType = "Online";
        SchedMeetingLink = string.Empty;
        SchedDate = DateTime.Today;
        // Start and end default to the first two slots, "08:00 AM" and "08:30 AM"; the literal
        // fallbacks apply only when TimeSlots is empty.
        SchedStartTime = TimeSlots.FirstOrDefault() ?? "09:00 AM";
        SchedEndTime = TimeSlots.Skip(1).FirstOrDefault() ?? SchedStartTime;
        SchedInterviewerEmployee = null;
        SchedPickedInterviewerEmployee = null;
        SchedInterviewEmployeeChips.Clear();
        SchedNotes = string.Empty;
        IsScheduleInterviewOpen = true;
    }

    [RelayCommand]
    private void CloseScheduleInterview()
    {
        IsScheduleInterviewOpen = false;
    }

    [RelayCommand]
    private async Task ConfirmScheduleInterviewAsync()
    {
        // Needs a chosen application and a date; otherwise nothing is sent.
        if (SchedSelectedApplication == null || !SchedDate.HasValue)
        {
            return;
        }

        // A blank start time falls back to 9 AM.
        string startTok = string.IsNullOrWhiteSpace(SchedStartTime) ? "09:00 AM" : SchedStartTime;
        DateTime startLocal = CombineLocalDateTime(SchedDate.Value, startTok);
        DateTime scheduledAtUtc = startLocal.ToUniversalTime();
        DateTime endUtc;
        if (!string.IsNullOrWhiteSpace(SchedEndTime))
        {
            DateTime endLocal = CombineLocalDateTime(SchedDate.Value, SchedEndTime!);
            endUtc = endLocal.ToUniversalTime();
            // An end at or before the start is replaced by one hour after the start: start 10:00
            // AM with end 09:30 AM gives an end of 11:00 AM.
            if (endUtc <= scheduledAtUtc)
            {
                endUtc = scheduledAtUtc.AddHours(1);
            }
        }
        else
        {
            // A blank end time also gives a one-hour interview.
            endUtc = scheduledAtUtc.AddHours(1);
        }

        // The single interviewer pick and the chips go into one list.
        List<Guid> extraInterviewers = new List<Guid>();
        if (SchedInterviewerEmployee != null)
        {
            extraInterviewers.Add(SchedInterviewerEmployee.Id);
        }

        foreach (InterviewerEmployeePick chip in SchedInterviewEmployeeChips)
        {
            extraInterviewers.Add(chip.EmployeeId);
        }

        // Distinct drops an employee chosen both as the single pick and as a chip.
        List<Guid> distinctExtra = extraInterviewers.Distinct().ToList();

        CreateRecruitmentInterviewDto dto = new CreateRecruitmentInterviewDto(
            SchedSelectedApplication.ApplicationId,
            string.IsNullOrWhiteSpace(SchedInterviewTitle) ? null : SchedInterviewTitle!.Trim(),
            scheduledAtUtc,
            endUtc,
            MapScheduleInterviewType(SchedInterviewType),
            string.IsNullOrWhiteSpace(SchedMeetingLink) ? null : SchedMeetingLink!.Trim(),
            string.IsNullOrWhiteSpace(SchedNotes) ? null : SchedNotes!.Trim(),
            distinctExtra.Count == 0 ? null : distinctExtra);

        Guid? created = await _recruitmentService.ScheduleInterviewAsync(dto);
        // A null id leaves the modal open with its input.
        if (!created.HasValue)
        {
            return;
        }

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(NotificationKind.Success, "Interview Scheduled", "Interview scheduled for " + SchedSelectedApplication.CandidateName + ".", null, TimeSpan.FromSeconds(4)));
        IsScheduleInterviewOpen = false;
        // Chips are cleared here as well as on the next open.
        SchedInterviewEmployeeChips.Clear();
        await LoadDashboardAsync();
        await LoadInterviewsAsync();
    }

    [RelayCommand]
    private void OpenCompleteInterview(InterviewRecord? row)
    {
        // Only rows in the scheduled state can be completed.
        if (row == null || !row.IsScheduled)
        {
            return;
        }

        _completeInterviewTargetId = row.Id;
        CompleteInterviewCandidateLabel = row.CandidateName;
        CompleteFeedbackText = string.Empty;
        CompleteRatingText = string.Empty;
        IsCompleteInterviewOpen = true;
    }

    [RelayCommand]
    private void CloseCompleteInterview()
    {
        IsCompleteInterviewOpen = false;
    }

    [RelayCommand]
    private async Task ConfirmCompleteInterviewAsync()
    {
        if (_completeInterviewTargetId == Guid.Empty)
        {
            return;
        }

        // A blank or unparseable rating is sent as no score, with no message; parsing uses the
        // current culture's number format.
        decimal? score = null;
        if (!string.IsNullOrWhiteSpace(CompleteRatingText)
            && decimal.TryParse(CompleteRatingText.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out decimal parsed))
        {
            score = parsed;
        }

        CompleteRecruitmentInterviewDto dto = new CompleteRecruitmentInterviewDto(
            string.IsNullOrWhiteSpace(CompleteFeedbackText) ? null : CompleteFeedbackText.Trim(),
            score);

        // A false result leaves the panel open and the target id set.
        if (!await _recruitmentService.CompleteInterviewAsync(_completeInterviewTargetId, dto))
        {
            return;
        }

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(NotificationKind.Success, "Interview Completed", "Interview feedback has been recorded.", null, TimeSpan.FromSeconds(4)));
        IsCompleteInterviewOpen = false;
        // Resetting the target means a second confirm returns early until another row is opened.
        _completeInterviewTargetId = Guid.Empty;
        await LoadDashboardAsync();
        await LoadInterviewsAsync();
    }

    [RelayCommand]
    private async Task CancelInterviewAsync(InterviewRecord? row)
    {
        // Only scheduled interviews can be cancelled.
        if (row == null || !row.IsScheduled)
        {
            return;
        }

        // A blocking Yes/No box; any answer but Yes ends the command.
        if (MessageBox.Show($"Cancel the scheduled interview for \"{row.CandidateName}\"?", "Cancel interview", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            // Reloads run only when the cancel call returns without throwing; API errors are then
            // swallowed by the first catch.
            await _recruitmentService.CancelInterviewAsync(row.Id);
            WeakReferenceMessenger.Default.Send(new ShowToastMessage(NotificationKind.Success, "Interview Cancelled", "Interview for " + row.CandidateName + " has been cancelled.", null, TimeSpan.FromSeconds(4)));
            await LoadDashboardAsync();
            await LoadInterviewsAsync();
        }
        catch (ApiException)
        {
        }
        catch (TenantException ex)
        {
            // Tenant errors show an authentication dialog, with a default session message when the
            // exception has none.
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Authentication", string.IsNullOrWhiteSpace(ex.Message) ? "Your session may have expired. Please sign in again." : ex.Message));
        }
        catch (Exception ex)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Cancel interview", ex.Message));
        }
    }

    // ── Paged Hired panel ────────────────────────────────────────────────────

    public ObservableCollection<HiredCandidateRecord> DisplayedHiredCandidates { get; } = new();

    public ObservableCollection<RcPageItem> HiredPageItems { get; } = new();

    /// <summary>
    /// Also raised by hand in OnHiredCurrentPageChanged, since HiredCurrentPage carries no
    /// NotifyPropertyChangedFor.
    /// </summary>
    public bool CanGoNextHiredPage => HiredCurrentPage < HiredTotalPages;
    public bool CanGoPrevHiredPage => HiredCurrentPage > 1;

    [RelayCommand]
    private void HiredNextPage()
    {
        // Moving the page starts a load through OnHiredCurrentPageChanged.
        if (CanGoNextHiredPage) HiredCurrentPage++;
    }

    [RelayCommand]
    private void HiredPrevPage()
    {
        if (CanGoPrevHiredPage) HiredCurrentPage--;
    }

    [RelayCommand]
    private void HiredGoToPage(int? page)
    {
        // Null or out-of-range page numbers are ignored.
        if (page.HasValue && page >= 1 && page <= HiredTotalPages)
        {
            HiredCurrentPage = page.Value;
        }
    }

    /// <summary>
    /// One button per page, with the current one marked.
    /// </summary>
    private void BuildHiredPageItems()
    {
        HiredPageItems.Clear();
        for (int p = 1; p <= HiredTotalPages; p++)
        {
            HiredPageItems.Add(new RcPageItem(p, p == HiredCurrentPage));
        }
    }

    [RelayCommand]
    private async Task SendToHrAsync(HiredCandidateRecord? row)
    {
        if (row == null)
        {
            return;
        }

        // Rows that don't allow sending get an error dialog and no server call.
        if (!row.CanSendToHr)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Send to HR", "This candidate is not in a state that can be sent to HR (already sent or completed)."));
            return;
        }

        try
        {
            RecruitmentCandidateDetailDto? result = await _recruitmentService.SendToHrAsync(row.Id);
            // A null response is treated as a failure and reported, not ignored.
            if (result == null)
            {
                WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Send to HR", "The server returned an empty response. Please try again."));
                return;
            }

            WeakReferenceMessenger.Default.Send(new ShowToastMessage(
                NotificationKind.Success,
                "Sent to HR",
                row.Name + " has been sent to HR.",
                null,
                TimeSpan.FromSeconds(4)));
            // Metrics, hired list and dashboard are reloaded so the row's new onboarding state and
            // the counts show.
            await LoadHiredMetricsAsync();
            await LoadHiredAsync();
            await LoadDashboardAsync();
        }
        catch (ApiException)
        {
        }
        catch (TenantException ex)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Authentication", string.IsNullOrWhiteSpace(ex.Message) ? "Your session may have expired. Please sign in again." : ex.Message));
        }
        catch (Exception ex)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Send to HR", ex.Message));
        }
    }

    /// <summary>
    /// Converts a hired candidate from the Hired panel into an employee once it has been sent to HR.
    /// </summary>
    [RelayCommand]
    private async Task ConvertToEmployeeAsync(HiredCandidateRecord? row)
    {
        if (row == null) return;

        // Rows not ready for conversion get an error dialog and no server call.
        if (!row.CanConvertToEmployee)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage(
                "Convert to Employee",
                "This candidate is not ready to be converted to an employee. Please send to HR first."));
            return;
        }

        await ConvertToEmployeeByIdAsync(row.Id, row.Name);
    }

    /// <summary>
    /// Converts the candidate selected in the pipeline panel (SelectedCandidate).
    /// </summary>
    [RelayCommand]
    private async Task ConvertPipelineCandidateToEmployeeAsync()
    {
        // Only a selected candidate in the hired stage can be converted from the pipeline panel;
        // otherwise nothing happens.
        if (SelectedCandidate == null || !SelectedCandidate.IsHiredStage)
            return;
        await ConvertToEmployeeByIdAsync(SelectedCandidate.Id, SelectedCandidate.Name);
    }

    /// <summary>
    /// Shared by both convert commands: it calls the service, reports the new employee code and
    /// reloads the hired sections and the dashboard.
    /// </summary>
    private async Task ConvertToEmployeeByIdAsync(Guid applicationId, string candidateName)
    {
        try
        {
            HRSystem.Application.DTOs.EmployeeDto? created = await _recruitmentService.ConvertToEmployeeAsync(applicationId);
            // A null employee is reported as an empty response.
            if (created == null)
            {
                WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Convert to Employee", "The server returned an empty response. Please try again."));
                return;
            }

            WeakReferenceMessenger.Default.Send(new ShowToastMessage(
                NotificationKind.Success,
                "Convert to Employee",
                candidateName + " has been successfully converted to an employee (" + created.EmployeeCode + ").",
                null,
                TimeSpan.FromSeconds(5)));
            await LoadHiredMetricsAsync();
            await LoadHiredAsync();
            await LoadDashboardAsync();
        }
        catch (ApiException)
        {
        }
        catch (TenantException ex)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Authentication",
                string.IsNullOrWhiteSpace(ex.Message)
                    ? "Your session may have expired. Please sign in again."
                    : ex.Message));
        }
        catch (Exception ex)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Convert to Employee", ex.Message));
        }
    }


    #region Add Candidate (UI)

    /// <summary>
    /// Department names only; ids are looked up by name in _departmentOptions.
    /// </summary>
    public ObservableCollection<string> DepartmentOptions { get; } = [];
    public ObservableCollection<string> CandJobOptions { get; } = [];

    public ObservableCollection<string> NewCandSkills { get; } = [];

    [RelayCommand]
    private void AddSkill()
    {
        // The input is trimmed; empty text or a skill already in the list, compared exactly, is
        // ignored and the input is kept.
        string skill = NewCandSkillInput.Trim();
        if (string.IsNullOrEmpty(skill) || NewCandSkills.Contains(skill))
        {
            return;
        }

        NewCandSkills.Add(skill);
        NewCandSkillInput = string.Empty;
    }

    [RelayCommand]
    private void RemoveSkill(string? skill)
    {
        // Removing a value that isn't in the list leaves it unchanged.
        NewCandSkills.Remove(skill!);
    }

    /// <summary>
    /// Dynamic rows for the Experience tab (Title + Company + Period per entry).
    /// </summary>
    public ObservableCollection<NewExpEntry> NewCandExperience { get; } = [];

    [RelayCommand]
    private void AddExperience()
    {
        // A title or a company is enough; the missing one is stored as a dash, and the period may
        // stay empty.
        string title = NewExpTitle.Trim();
        string company = NewExpCompany.Trim();
        if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(company))
        {
            return;
        }

        NewCandExperience.Add(new NewExpEntry(
            string.IsNullOrEmpty(title) ? "—" : title,
            string.IsNullOrEmpty(company) ? "—" : company,
            NewExpPeriod.Trim()));
        // The entry fields are cleared only after a row was added.
        NewExpTitle = string.Empty;
        NewExpCompany = string.Empty;
        NewExpPeriod = string.Empty;
    }

    [RelayCommand]
    private void RemoveExperience(NewExpEntry entry)
    {
        NewCandExperience.Remove(entry);
    }

    [RelayCommand]
    private void OpenAddCandidate()
    {
        NewCandName = string.Empty;
        NewCandEmail = string.Empty;
        NewCandPhone = string.Empty;
        // The default job is the first real title, skipping the "All" entry at index 0, or empty
        // when there are no titles.
        NewCandJob = CandJobOptions.Skip(1).FirstOrDefault() ?? "";
        NewCandNotes = string.Empty;
        // The default source matches the first entry of CandSourceOptions.
        NewCandSource = "LinkedIn";
        NewCandCurrentCompany = string.Empty;
        NewCandCvLink = string.Empty;
        NewCandLinkedIn = string.Empty;
        NewCandSalaryMin = string.Empty;
        NewCandSalaryMax = string.Empty;
        NewCandSkillInput = string.Empty;
        NewCandSkills.Clear();
        NewExpTitle = string.Empty;
        NewExpCompany = string.Empty;
        NewExpPeriod = string.Empty;
        NewCandExperience.Clear();
        IsAddCandidateOpen = true;
    }

    [RelayCommand]
    private void CloseAddCandidate()
    {
        IsAddCandidateOpen = false;
    }

    [RelayCommand]
    private void UploadCv()
    {
        // Only the local file path is stored here; the upload happens on submit, in
        // ResolveCvUrlForCreateAsync.
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Select CV / Resume",
            Filter = "Documents (*.pdf;*.doc;*.docx)|*.pdf;*.doc;*.docx|All files (*.*)|*.*"
        };

        if (dlg.ShowDialog() == true)
        {
            NewCandCvLink = dlg.FileName;
        }
    }

    /// <summary>
    /// Resolves the CV stored on the DTO: keeps existing <c>http(s)</c> URLs, otherwise uploads a picked file to storage.
    /// </summary>
    private async Task<string?> ResolveCvUrlForCreateAsync()
    {
        // Empty text gives null; the caller only calls this for non-blank text, so null there
        // means the CV couldn't be resolved.
        string raw = NewCandCvLink.Trim();
        if (string.IsNullOrEmpty(raw))
        {
            return null;
        }

        if (raw.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || raw.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return raw;
        }

        // A path that no longer exists shows an error dialog and gives null, which stops the
        // candidate from being created.
        if (!File.Exists(raw))
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage(
                "CV",
                "The selected CV file could not be found. Please choose the file again."));
            return null;
        }

        // The file goes to the "recruitment/cvs" folder; a blank returned URL counts as a failed
        // upload.
        string? publicUrl = await _fileUploadService.UploadFileAsync(raw, "recruitment/cvs");
        if (string.IsNullOrWhiteSpace(publicUrl))
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage(
                "CV upload",
                "Could not upload the CV to storage. Please try again."));
            return null;
        }

        return publicUrl;
    }

    #endregion

    // ─── Shared option lists ─────────────────────────────────────────────────

    public ObservableCollection<string> StageOptions { get; } = [];
    public ObservableCollection<string> CandDateOptions { get; } = [];
    /// <summary>
    /// Plain labels sent as the application source; they are not localized.
    /// </summary>
    public List<string> CandSourceOptions { get; } = ["LinkedIn", "Referral", "Website", "Other"];

    /// <summary>Rebuilds the localized option lists, column names and pagination labels after a language change.</summary>
    public void RefreshLocalized()
    {
        // The flag is cleared in finally, so a failing resource lookup can't leave the filter
        // hooks switched off.
        _refreshingLocalized = true;
        try
        {
            // ── Rebuild option collections that are created once in the constructor ──
            RebuildOptions(IntStatusOptions, new[] { L("Rc_FilterAllStatuses"), L("Rc_FilterScheduled"), L("Rc_FilterCompleted"), L("Rc_FilterCancelled") });
            // Rebuilding the list drops the selected string, so the display is restored from the
            // stored key in the new language.
            IntStatusFilter = KeyToIntStatusDisplay(_intStatusKey);

            RebuildOptions(IntTypeOptions, new[] { L("Rc_FilterAllTypes"), L("Rc_FilterOnline"), L("Rc_FilterOnSite") });
            IntTypeFilter = KeyToIntTypeDisplay(_intTypeKey);

            RebuildOptions(PipelineStageFilterOptions, new[] { L("Rc_FilterAllStages"), L("Rc_FilterApplied"), L("Rc_FilterScreening"), L("Rc_FilterTechnicalInterview"), L("Rc_FilterHRInterview") });
            PipelineStageFilter = KeyToPipelineStageDisplay(_pipelineStageKey);

            RebuildOptions(StageOptions, new[] { L("Rc_FilterAll"), L("Rc_FilterApplied"), L("Rc_FilterScreening"), L("Rc_FilterInterview"), L("Rc_FilterOffer"), L("Rc_FilterHired") });
            CandStageFilter = KeyToCandStageDisplay(_candStageKey);

            RebuildOptions(CandDateOptions, new[] { L("Rc_FilterAll"), L("Rc_FilterLast7Days"), L("Rc_FilterLast30Days"), L("Rc_FilterLast90Days") });
            CandDateFilter = KeyToCandDateDisplay(_candDateKey);

            // ── "All" placeholders in job dropdowns ──────────────────────
            if (IntJobOptions.Count > 0)
            {
                // Only the "All" entry at index 0 is translated; job titles stay as loaded, and
                // the selection is reset only when the key is "All".
                IntJobOptions[0] = L("Rc_FilterAllJobs");
                if (_intJobKey == "All") IntJobFilter = IntJobOptions[0];
            }
            if (CandJobOptions.Count > 0)
            {
                CandJobOptions[0] = L("Rc_FilterAll");
                if (_candJobKey == "All") CandJobFilter = CandJobOptions[0];
            }

            // ── Pipeline column names ────────────────────────────────────
            var rebuiltCols = PipelineColumns.ToList();
            // Columns are records, so each is replaced by a copy with the new name for bound views
            // to pick up, while its cards stay the same.
            PipelineColumns.Clear();
            foreach (PipelineBoardColumn col in rebuiltCols)
            {
                PipelineColumns.Add(col with { Name = StageKeyToLocalizedLabel(col.StageKey) });
            }

            // ── Parametric pagination strings (page/total changed, re-format) ─
            JobsPaginationInfo  = string.Format(L("Rc_PaginationShowing"),
                (JobsCurrentPage - 1) * PageSize + 1,
                Math.Min((JobsCurrentPage - 1) * PageSize + PageSize, _jobsTotalCount),
                _jobsTotalCount, L("Rc_UnitJobs"));
            // All pagination strings are re-formatted from the stored pages and totals, with no
            // server call.
            CandPaginationInfo  = string.Format(L("Rc_PaginationPage"), CandCurrentPage, CandTotalPages);
            IntPaginationInfo   = string.Format(L("Rc_PaginationShowing"),
                (IntCurrentPage - 1) * PageSize + 1,
                Math.Min((IntCurrentPage - 1) * PageSize + PageSize, _intTotalCount),
                _intTotalCount, L("Rc_UnitInterviews"));
            HiredPaginationInfo = string.Format(L("Rc_PaginationShowing"),
                (HiredCurrentPage - 1) * PageSize + 1,
                Math.Min((HiredCurrentPage - 1) * PageSize + PageSize, _hiredPagedTotalCount),
                _hiredPagedTotalCount, L("Rc_UnitCandidates"));

            // ── KPI section header ───────────────────────────────────────
            ActiveOpeningsLabel = L("Rc_ActiveOpeningsLabel");

            // These computed titles notify only when SelectedTabIndex changes, so they are raised
            // here for the new language.
            OnPropertyChanged(nameof(TabTitle));
            OnPropertyChanged(nameof(TabSubtitle));
        }
        finally
        {
            _refreshingLocalized = false;
        }
    }

    /// <summary>
    /// Clears and refills the same collection instance, so bindings to it stay in place.
    /// </summary>
    private static void RebuildOptions(ObservableCollection<string> col, string[] items)
    {
        col.Clear();
        foreach (string item in items) col.Add(item);
    }

    // Reverse-map a stored key to the current localized display string.
    private string KeyToIntStatusDisplay(string key) => key switch
    {
        "Scheduled" => L("Rc_FilterScheduled"),
        "Completed" => L("Rc_FilterCompleted"),
        "Cancelled" => L("Rc_FilterCancelled"),
        _ => L("Rc_FilterAllStatuses"),
    };

    /// <summary>
    /// Maps the stored type key back to its display string; the empty key and anything unknown give
    /// "all types".
    /// </summary>
    private string KeyToIntTypeDisplay(string key) => key switch
    {
        "Online" => L("Rc_FilterOnline"),
        "OnSite" => L("Rc_FilterOnSite"),
        _        => L("Rc_FilterAllTypes"),
    };

    /// <summary>
    /// These keys follow s_pipelineKeys, such as "Technical Interview", not the column keys carried
    /// on the cards.
    /// </summary>
    private string KeyToPipelineStageDisplay(string key) => key switch
    {
        "Applied"             => L("Rc_FilterApplied"),
        "Screening"           => L("Rc_FilterScreening"),
        "Technical Interview" => L("Rc_FilterTechnicalInterview"),
        "HR Interview"        => L("Rc_FilterHRInterview"),
        _                     => L("Rc_FilterAllStages"),
    };

    /// <summary>
    /// Maps the stored candidate stage key back to its display string; unknown keys give "All".
    /// </summary>
    private string KeyToCandStageDisplay(string key) => key switch
    {
        "Applied"   => L("Rc_FilterApplied"),
        "Screening" => L("Rc_FilterScreening"),
        "Interview" => L("Rc_FilterInterview"),
        "Offer"     => L("Rc_FilterOffer"),
        "Hired"     => L("Rc_FilterHired"),
        _           => L("Rc_FilterAll"),
    };

    /// <summary>
    /// Date keys follow s_candDateKeys; unknown keys give "All".
    /// </summary>
    private string KeyToCandDateDisplay(string key) => key switch
    {
        "Last 7 Days"  => L("Rc_FilterLast7Days"),
        "Last 30 Days" => L("Rc_FilterLast30Days"),
        "Last 90 Days" => L("Rc_FilterLast90Days"),
        _              => L("Rc_FilterAll"),
    };

    /// <summary>
    /// Index into PipelineStageOptions for a backend column key; -1 for any key not listed.
    /// </summary>
    private static int PipelineStageKeyToOptionIndex(string key) => key switch
    {
        "Applied"     => 0,
        "Screening"   => 1,
        "Technical"   => 2,
        "HrInterview" => 3,
        "Offer"       => 4,
        "Hired"       => 5,
        _             => -1,
    };

    /// <summary>
    /// Accepts both the filter spelling and the column-key spelling of the two interview stages;
    /// keys such as "Offer" and "Hired" are shown as they are.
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
    /// True until the first InitializeAsync run ends, successfully or not.
    /// </summary>
    [ObservableProperty] private bool _isInitializing = true;

    /// <summary>
    /// Starts at 1, so the page opens on the job openings tab; every dependent tab flag, title and
    /// button is raised with it.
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

    /// <summary>
    /// Changing it reloads the job list through OnJobsCurrentPageChanged.
    /// </summary>
    [ObservableProperty] private int _jobsCurrentPage = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNextJobsPage))]
    [NotifyPropertyChangedFor(nameof(CanGoPrevJobsPage))]
    private int _jobsTotalPages = 1;

    [ObservableProperty] private string _jobsPaginationInfo = "";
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

    // ════════════════════════════════════════════════════════════════════
    // TAB_CANDIDATES – search, filter, paginate, detail panel
    // ════════════════════════════════════════════════════════════════════
    [ObservableProperty] private int _candInInterview;
    [ObservableProperty] private int _candOffersSent;

    // Search / filters
    [ObservableProperty] private string _candSearchQuery = string.Empty;
    /// <summary>
    /// These start values are replaced in the constructor with localized strings through the
    /// backing fields.
    /// </summary>
    [ObservableProperty] private string _candStageFilter = "All Stages";
    [ObservableProperty] private string _candDateFilter = "All Time";
    [ObservableProperty] private string _candJobFilter = "All Jobs";

    // Pagination
    [ObservableProperty] private int _candCurrentPage = 1;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNextCandPage))]
    [NotifyPropertyChangedFor(nameof(CanGoPrevCandPage))]
    private int _candTotalPages = 1;
    [ObservableProperty] private string _candPaginationInfo = "Showing 0 of 0 candidates";

    // Detail panel
    [ObservableProperty] private bool _isCandidateDetailOpen;
    [ObservableProperty] private CandidateRecord? _selectedCandidate;
    [ObservableProperty] private string _newRecruiterNote = string.Empty;

    // ════════════════════════════════════════════════════════════════════
    // TAB_PIPELINE
    // ════════════════════════════════════════════════════════════════════
    [ObservableProperty] private bool _isPipelineProfileOpen;
    [ObservableProperty] private PipelineCandidateCard? _selectedPipelineCard;
    [ObservableProperty] private string _pipelineSearchText = string.Empty;
    [ObservableProperty] private string? _pipelineStageFilter = "All Stages";
    // Move-to-stage modal
    [ObservableProperty] private bool _isMoveStageModalOpen;
    [ObservableProperty] private PipelineCandidateCard? _moveStageCandidate;
    /// <summary>
    /// Overwritten by OpenMoveStageModal with the next stage in PipelineStageOptions.
    /// </summary>
    [ObservableProperty] private string _moveStageTargetStage = "Interview";
    [ObservableProperty] private string _moveStageNotes = string.Empty;
    /// <summary>
    /// Starts false, but every OpenMoveStageModal call sets it to true.
    /// </summary>
    [ObservableProperty] private bool _moveStageNotifyCandidate;

    /// <summary>
    /// Acts only as a trigger: choosing an employee adds a chip and the hook sets it back to null.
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
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNextIntPage))]
    [NotifyPropertyChangedFor(nameof(CanGoPrevIntPage))]
    private int _intTotalPages = 1;
    [ObservableProperty] private string _intPaginationInfo = "Showing 0 of 0 interviews";

    // Schedule Interview Modal
    [ObservableProperty] private bool _isScheduleInterviewOpen;
    [ObservableProperty] private ScheduleApplicationOption? _schedSelectedApplication;
    [ObservableProperty] private string _schedInterviewTitle = string.Empty;
    /// <summary>
    /// Replaced with "Online" each time the schedule modal opens.
    /// </summary>
    [ObservableProperty] private string _schedInterviewType = "Onsite";

    // Schedule Meeting Form
    [ObservableProperty] private string _schedMeetingLink = "";
    /// <summary>
    /// Null until the schedule modal sets today; ConfirmScheduleInterviewAsync won't send without a
    /// date.
    /// </summary>
    [ObservableProperty] private DateTime? _schedDate = null;
    [ObservableProperty] private string _schedStartTime = "09:00";
    [ObservableProperty] private string _schedEndTime = "10:00";
    [ObservableProperty] private EmployeeSelectDto? _schedInterviewerEmployee;

    [ObservableProperty] private EmployeeSelectDto? _schedPickedInterviewerEmployee;
    [ObservableProperty] private string _schedNotes = "";

    // Complete Interview Panel
    [ObservableProperty] private bool _isCompleteInterviewOpen = false;
    [ObservableProperty] private string _completeInterviewCandidateLabel = "";
    [ObservableProperty] private string _completeFeedbackText = "";
    [ObservableProperty] private string _completeRatingText = "";

    // Hired Candidates Pagination
    [ObservableProperty] private int _hiredTotalCount = 0;
    [ObservableProperty] private int _hiredPendingOnboarding = 0;
    [ObservableProperty] private string _hiredConvertedPercent = "0%";
    [ObservableProperty] private int _hiredCurrentPage = 1;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNextHiredPage))]
    [NotifyPropertyChangedFor(nameof(CanGoPrevHiredPage))]
    private int _hiredTotalPages = 1;
    [ObservableProperty] private string _hiredPaginationInfo = "Showing 0 of 0 candidates";

    // ADD CANDIDATE FORM
    [ObservableProperty] private bool _isAddCandidateOpen = false;
    /// <summary>
    /// Set for the length of ConfirmAddCandidateAsync, whose first check ignores a second submit
    /// while one is running.
    /// </summary>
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
    [ObservableProperty] private string _newCandSalaryMin = "";
    [ObservableProperty] private string _newCandSalaryMax = "";
    [ObservableProperty] private string _newCandCvLink = "";
    
    // Skill Tags
    [ObservableProperty]
    private string _newCandSkillInput = "";

    // WORK EXPERIENCE INPUT
    [ObservableProperty] private string _newExpTitle = "";
    [ObservableProperty] private string _newExpCompany = "";

    [ObservableProperty]
    private string _newExpPeriod = "";

    partial void OnJobsCurrentPageChanged(int value)
    {
        // The task is discarded, so page changes don't wait for the load to end.
        _ = LoadJobOpeningsAsync();
    }

    partial void OnNewJobDepartmentChanged(string value)
    {
        // Skipped while _suppressJobPositionReload is set during a programmatic assignment.
        if (!_suppressJobPositionReload)
        {
            _ = LoadNewJobPositionsAsync(value);
        }
    }

    partial void OnNewJobPositionChanged(PositionSelectDto value)
    {
        // Picking a position copies its title into the job title, replacing typed text; clearing
        // the position to null leaves the title alone.
        if (value != null)
        {
            NewJobTitle = value.Title;
        }
    }

    partial void OnEditJobDepartmentChanged(string value)
    {
        // Skipped while _suppressJobPositionReload is set during a programmatic assignment.
        if (!_suppressJobPositionReload)
        {
            _ = LoadEditJobPositionsAsync(value);
        }
    }

    partial void OnEditJobPositionChanged(PositionSelectDto value)
    {
        // Picking a position copies its title into the edit form's job title.
        if (value != null)
        {
            EditJobTitle = value.Title;
        }
    }

    partial void OnCandSearchQueryChanged(string value)
    {
        // Returns to page 1 first; when the page wasn't 1 already, that also fires
        // OnCandCurrentPageChanged, so two loads start.
        CandCurrentPage = 1;
        _ = LoadCandidatesAsync();
    }

    partial void OnCandStageFilterChanged(string value)
    {
        if (_refreshingLocalized) return;
        // The chosen display string is found by position: the third entry maps to "Screening"; a
        // string not in the list gives "All".
        int index = StageOptions.IndexOf(value);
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
        // The localized "All" entry at index 0 maps to the "All" key; any other value is sent as
        // the job title itself.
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
        // A null filter counts as index 0.
        int index = value == null ? 0 : PipelineStageFilterOptions.IndexOf(value);
        // Index 0 and unknown strings give an empty key, so no stage filter is sent.
        _pipelineStageKey = index > 0 && index < s_pipelineKeys.Length ? s_pipelineKeys[index] : "";
        _ = LoadPipelineAsync();
    }

    partial void OnMoveStagePickedInterviewerEmployeeChanged(EmployeeSelectDto value)
    {
        // The reset to null below re-enters this hook and ends here.
        if (value == null) return;
        // An employee already in the chips isn't added twice; the picker is only cleared.
        if (MoveStageInterviewers.Any(x => x.EmployeeId == value.Id))
        {
            MoveStagePickedInterviewerEmployee = null;
            OnPropertyChanged(nameof(MoveStagePickedInterviewerEmployee));
            return;
        }
        MoveStageInterviewers.Add(new InterviewerEmployeePick(value.Id, value.FullName));
        MoveStagePickedInterviewerEmployee = null;
        OnPropertyChanged(nameof(MoveStagePickedInterviewerEmployee));
    }

    partial void OnIntSearchTextChanged(string value)
    {
        // Returns to page 1 first, which may also start a load through the page hook.
        IntCurrentPage = 1;
        _ = LoadInterviewsAsync();
    }

    partial void OnIntStatusFilterChanged(string value)
    {
        if (_refreshingLocalized) return;
        int index = IntStatusOptions.IndexOf(value);
        // Index 0, "all statuses", maps to the empty key, which LoadInterviewsAsync sends as
        // "All".
        _intStatusKey = index >= 0 && index < s_intStatusKeys.Length ? s_intStatusKeys[index] : "";
        IntCurrentPage = 1;
        _ = LoadInterviewsAsync();
    }

    partial void OnIntTypeFilterChanged(string value)
    {
        if (_refreshingLocalized) return;
        int index = IntTypeOptions.IndexOf(value);
        // Index 0 maps to the empty key, which LoadInterviewsAsync sends as "All".
        _intTypeKey = index >= 0 && index < s_intTypeKeys.Length ? s_intTypeKeys[index] : "";
        IntCurrentPage = 1;
        _ = LoadInterviewsAsync();
    }

    partial void OnIntJobFilterChanged(string value)
    {
        if (_refreshingLocalized) return;
        // The localized "All" entry maps to "All"; other values are sent as job titles.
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
        // The reset to null below re-enters this hook and ends here.
        if (value == null) return;
        // Duplicates are dropped; the picker is only cleared.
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
        // Raised here because HiredCurrentPage has no NotifyPropertyChangedFor attributes.
        OnPropertyChanged(nameof(CanGoNextHiredPage));
        OnPropertyChanged(nameof(CanGoPrevHiredPage));
        _ = LoadHiredAsync();
    }

    /// <summary>
    /// Each array runs parallel to its option list, entry by entry, as built in the constructor and
    /// in RefreshLocalized; adding an option means adding its key at the same position.
    /// </summary>
    private static readonly string[] s_intStatusKeys = { "", "Scheduled", "Completed", "Cancelled" };
    private static readonly string[] s_intTypeKeys = { "", "Online", "OnSite" };
    private static readonly string[] s_pipelineKeys = { "", "Applied", "Screening", "Technical Interview", "HR Interview" };
    private static readonly string[] s_candStageKeys = { "All", "Applied", "Screening", "Interview", "Offer", "Hired" };
    private static readonly string[] s_candDateKeys = { "All", "Last 7 Days", "Last 30 Days", "Last 90 Days" };

    [RelayCommand]
    private async Task ConfirmAddCandidateAsync()
    {
        // Ignored while a submit is running or when the name is blank.
        if (IsAddingCandidate || string.IsNullOrWhiteSpace(NewCandName)) return;
        (Guid JobOpeningId, string Title) selected = _jobOpeningPickList.FirstOrDefault(j => j.Title == NewCandJob);
        // The chosen job title must match an entry in _jobOpeningPickList; with no match the tuple
        // is default and nothing is sent.
        if (selected.JobOpeningId == default || selected.JobOpeningId == Guid.Empty) return;
        // Cleared in finally, including on the early return after a CV failure.
        IsAddingCandidate = true;
        try
        {
            string? resolvedCvUrl = null;
            if (!string.IsNullOrWhiteSpace(NewCandCvLink))
            {
                // A null result means the resolver already showed an error, so the candidate isn't
                // created.
                resolvedCvUrl = await ResolveCvUrlForCreateAsync();
                if (resolvedCvUrl is null) return;
            }

            // Empty skill and experience lists are sent as null; experience rows get an empty
            // location and no bullets.
            var skills = NewCandSkills.Count > 0 ? NewCandSkills.ToList() : null;
            var experience = NewCandExperience.Count > 0
                ? NewCandExperience
                    .Select(e => new ExperienceEntryDto(
                        e.Title,
                        e.Company,
                        string.Empty,
                        e.Period,
                        new List<string>()))
                    .ToList()
                : null;

            // Parsed with the current culture; empty or invalid text is sent as no salary bound.
            decimal? salaryMin = decimal.TryParse(NewCandSalaryMin, out decimal sMin) ? sMin : null;
            decimal? salaryMax = decimal.TryParse(NewCandSalaryMax, out decimal sMax) ? sMax : null;

            // A blank email is sent as "unknown@local", the rating as 0, and blank optional fields
            // as null.
            var createDto = new CreateRecruitmentApplicationDto(
                JobOpeningId: selected.JobOpeningId,
                FullName: NewCandName.Trim(),
                Email: string.IsNullOrWhiteSpace(NewCandEmail) ? "unknown@local" : NewCandEmail.Trim(),
                Phone: string.IsNullOrWhiteSpace(NewCandPhone) ? null : NewCandPhone.Trim(),
                LinkedInUrl: string.IsNullOrWhiteSpace(NewCandLinkedIn) ? null : NewCandLinkedIn.Trim(),
                Location: null,
                ProfessionalTitle: null,
                Summary: null,
                Skills: skills,
                Experience: experience,
                Rating: 0,
                AvatarColor: "#3B82F6",
                ApplicationSource: string.IsNullOrWhiteSpace(NewCandSource) ? null : NewCandSource,
                CurrentCompany: string.IsNullOrWhiteSpace(NewCandCurrentCompany) ? null : NewCandCurrentCompany,
                ExpectedSalaryMin: salaryMin,
                ExpectedSalaryMax: salaryMax,
                CvUrl: resolvedCvUrl,
                CvDocumentId: null,
                RecruiterNotes: string.IsNullOrWhiteSpace(NewCandNotes) ? null : NewCandNotes.Trim());

            RecruitmentCandidateDetailDto? result = await _recruitmentService.CreateApplicationAsync(createDto);
            // A null result shows nothing and leaves the form open.
            if (result is not null)
            {
                WeakReferenceMessenger.Default.Send(new ShowToastMessage(
                    NotificationKind.Success,
                    "Candidate Added",
                    $"{NewCandName} has been added successfully.",
                    null,
                    TimeSpan.FromSeconds(4)));
                IsAddCandidateOpen = false;
                // Returns the candidate list to page 1, which starts a load when the page changes,
                // before the explicit reloads.
                CandCurrentPage = 1;
                await LoadCandidateStatsAsync();
                await LoadCandidatesAsync();
                await LoadPipelineAsync();
                await LoadHiredAsync();
                await LoadDashboardAsync();

                // After the reload, the new card is selected in the "Applied" column when its id
                // is there; otherwise the selection becomes null.
                PipelineBoardColumn? appliedCol = PipelineColumns.FirstOrDefault(col => string.Equals(col.StageKey, "Applied", StringComparison.Ordinal));
                SelectedPipelineCard = appliedCol?.Candidates.FirstOrDefault(c => c.Id == result.Id);
            }
        }
        catch (ApiException) { }
        catch (TenantException ex)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Authentication",
                string.IsNullOrWhiteSpace(ex.Message) ? "Your session may have expired. Please sign in again." : ex.Message));
        }
        catch (Exception ex)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Add Candidate", ex.Message));
        }
        finally { IsAddingCandidate = false; }
    }
}

/// <summary>
/// One row of the dashboard stage summary, built from the dashboard DTO.
/// </summary>
public record PipelineStageItem(string Name, int Count, bool IsActive, string Color);

public record ActiveJobItem(string Title, string Department, int Applicants, string DaysOpen, string Status)
{
    /// <summary>
    /// True only when Status is exactly "Delayed".
    /// </summary>
    public bool IsDelayed => Status == "Delayed";
}
