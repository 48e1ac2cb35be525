using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Globalization;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace HRSystem.Client.ViewModels.Pages;

public partial class RecruitmentViewModel : ObservableObject, IRefreshable
{
    private static InterviewRecord MapInterviewRow(RecruitmentInterviewRowDto r)
    {
        // Only a label that parses as a single invariant date and time gives a date. Anything
        // else, such as a range, falls back to today. The full label is still kept in Time.
        var date = DateTime.TryParse(r.DateTimeRangeLabel, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d
            : DateTime.Today;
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

    private static HiredCandidateRecord MapHiredRow(RecruitmentHiredRowDto r)
    {
        return new HiredCandidateRecord
        {
            Id = r.ApplicationId,
            Name = r.Name,
            Email = r.Email,
            Job = r.JobTitle,
            Department = r.OnboardingStatusLabel,
            HireDate = r.HireDate ?? DateTime.UtcNow,
            StartDate = r.HireDate ?? DateTime.UtcNow,
            Status = r.OnboardingStatusLabel,
            OnboardingStatus = r.OnboardingStatus,
            Initials = r.Initials,
            AvatarColor = r.AvatarColor,
        };
    }

    private static string InitialsFromName(string name)
    {
        // Two or more words give the first letters of the first and last word, so "Ana Maria Cruz"
        // becomes "AC". A single word gives its first two characters, so "Li" becomes "LI". An
        // empty name gives "?".
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
            return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
        return name.Length > 0 ? name[..Math.Min(2, name.Length)].ToUpperInvariant() : "?";
    }

    /// <summary>
    /// Any label other than these two, including "Full-time", maps to FullTime.
    /// </summary>
    private static EmploymentType MapEmploymentType(string label) => label switch
    {
        "Part-time" => EmploymentType.PartTime,
        "Contract" => EmploymentType.Contract,
        _ => EmploymentType.FullTime,
    };

    private static string ToApiStage(string uiStage) =>
        uiStage == "HR Interview" ? "HrInterview" : uiStage.Replace(" ", "", StringComparison.Ordinal);

    /// <summary>
    /// Only "On-site" or "OnSite", in any case, select OnSite. Null, blank and every other label
    /// become Online.
    /// </summary>
    private static RecruitmentInterviewType MapScheduleInterviewType(string? label) =>
        !string.IsNullOrWhiteSpace(label) &&
        (string.Equals(label, "On-site", StringComparison.OrdinalIgnoreCase) ||
         string.Equals(label, "OnSite", StringComparison.OrdinalIgnoreCase))
            ? RecruitmentInterviewType.OnSite
            : RecruitmentInterviewType.Online;

    private static DateTime CombineLocalDateTime(DateTime date, string timeSlot)
    {
        // The date is formatted with the short "d" pattern and parsed back in the same current
        // culture, so the two round-trip. A slot of "02:30 PM" gives 14:30 local time on that
        // date. An unparseable slot falls back to 09:00.
        if (DateTime.TryParse($"{date:d} {timeSlot}", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal,
                out var combined))
            return DateTime.SpecifyKind(combined, DateTimeKind.Local);

        return date.Date.AddHours(9);
    }

    /// <summary>
    /// Tab indices 0 to 5 follow the same order as TabTitle and TabSubtitle.
    /// </summary>
    public bool IsDashboardTab => SelectedTabIndex == 0;
    public bool IsJobOpeningTab => SelectedTabIndex == 1;
    public bool IsCandidatesTab => SelectedTabIndex == 2;
    public bool IsPipelineTab => SelectedTabIndex == 3;
    public bool IsInterviewMgmtTab => SelectedTabIndex == 4;
    public bool IsHiredTab => SelectedTabIndex == 5;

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

    public bool ShowPostJobButton => SelectedTabIndex == 1;
    public bool ShowAddCandidateButton => SelectedTabIndex == 3;
    public bool ShowScheduleInterviewButton => SelectedTabIndex == 4;

    // ── Tab switching ────────────────────────────────────────

    [RelayCommand]
    private void SelectTab(string idx)
    {
        // Throws if the parameter is not an integer. Switching tabs closes every modal listed
        // here, so none of them stays open over another tab.
        SelectedTabIndex = int.Parse(idx);
        IsPostJobModalOpen     = false;
        IsEditJobModalOpen     = false;
        IsCandidateDetailOpen  = false;
        IsMoveStageModalOpen   = false;
        IsScheduleInterviewOpen = false;
        IsAddCandidateOpen     = false;
    }

    // ── Active Pipeline ──────────────────────────────────────

    public ObservableCollection<PipelineStageItem> PipelineStages { get; }
    public ObservableCollection<ActiveJobItem>       ActiveJobs       { get; }
    public ObservableCollection<UpcomingInterviewItem> UpcomingInterviews { get; }

    // ── Job Openings ─────────────────────────────────────────

    public ObservableCollection<JobOpeningRecord> DisplayedJobOpenings { get; }
    public ObservableCollection<RcPageItem>        JobsPageItems        { get; }

    /// <summary>
    /// With zero pages both checks are false, because the current page is never below 1.
    /// </summary>
    public bool CanGoNextJobsPage => JobsCurrentPage < JobsTotalPages;
    public bool CanGoPrevJobsPage => JobsCurrentPage > 1;

    [RelayCommand] private void JobsNextPage()
    {
        if (CanGoNextJobsPage) { JobsCurrentPage++; }
    }

    [RelayCommand] private void JobsPrevPage()
    {
        if (CanGoPrevJobsPage) { JobsCurrentPage--; }
    }

    [RelayCommand] private void JobsGoToPage(int? page)
    {
        // Out-of-range or null page numbers are ignored.
        if (page is { } p && p >= 1 && p <= JobsTotalPages) { JobsCurrentPage = p; }
    }

    private void BuildJobsPageItems()
    {
        JobsPageItems.Clear();
        // Rebuilds the page buttons and marks the current one. Zero pages give an empty list.
        for (var i = 1; i <= JobsTotalPages; i++)
            JobsPageItems.Add(new RcPageItem(i, i == JobsCurrentPage));
    }

    public List<string> EmploymentTypeOptions { get; }
    public ObservableCollection<PositionSelectDto> NewJobPositionOptions { get; }

    [RelayCommand] private void SelectEmploymentType(string type) => NewJobEmploymentType = type;

    [RelayCommand]
    private async Task OpenPostJobModalAsync()
    {
        NewJobTitle = string.Empty;
        NewJobLocation = string.Empty;
        NewJobEmploymentType = "Full-time";
        NewJobVacancies = 1;
        NewJobDescription = string.Empty;
        NewJobPosition = null;
        // The flag is raised only for the department assignment. The positions are then loaded
        // once, explicitly, by the awaited call below.
        _suppressJobPositionReload = true;
        if (DepartmentOptions.Count > 0)
            NewJobDepartment = DepartmentOptions[0];
        _suppressJobPositionReload = false;
        await LoadNewJobPositionsAsync(NewJobDepartment);
        IsPostJobModalOpen = true;
    }

    [RelayCommand] private void ClosePostJobModal() => IsPostJobModalOpen = false;

    private async Task LoadNewJobPositionsAsync(string departmentName)
    {
        NewJobPosition = null;
        NewJobPositionOptions.Clear();
        var dept = _departmentOptions.FirstOrDefault(d => d.Name == departmentName);
        if (dept is null)
            return;

        // A null response is treated as no positions.
        var positions = await _recruitmentService.GetPositionsByDepartmentAsync(dept.Id) ?? [];
        // The positions request is awaited, so the selected department may have changed before it
        // returns. Results for a department that is no longer selected are dropped, leaving the
        // options of the newer load.
        if (NewJobDepartment != departmentName)
            return;

        foreach (var p in positions)
            NewJobPositionOptions.Add(p);
    }

    [RelayCommand]
    private async Task SubmitNewJobAsync()
    {
        if (string.IsNullOrWhiteSpace(NewJobTitle))
            return;

        try
        {
            var dept = _departmentOptions.FirstOrDefault(d => d.Name == NewJobDepartment);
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
            // A null result leaves the modal open with its input intact.
            if (created is null)
                return;

            IsPostJobModalOpen = false;
            // Returns to the first page before the lists are reloaded.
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
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage(
                L("Rc_PostNewJobTitle"),
                string.IsNullOrWhiteSpace(ex.Message) ? L("Err_RequestFailed") : ex.Message));
        }
    }

    // ── Edit Job Opening ─────────────────────────────────────

    public ObservableCollection<PositionSelectDto> EditJobPositionOptions { get; }

    [RelayCommand]
    private async Task OpenEditJobModalAsync(JobOpeningRecord job)
    {
        // The id is stored before the await, so the save targets this job even when the detail
        // fetch fails.
        _editJobId = job.Id;

        var full = await _recruitmentService.GetJobOpeningByIdAsync(job.Id);
        if (full is not null)
        {
            // The flag wraps only the department assignment. The awaited call below loads the
            // positions before EditJobPosition is matched against them.
            _suppressJobPositionReload = true;
            EditJobDepartment = full.DepartmentName ?? full.DepartmentDisplay;
            _suppressJobPositionReload = false;
            await LoadEditJobPositionsAsync(EditJobDepartment);
            EditJobPosition = EditJobPositionOptions.FirstOrDefault(p => p.Id == full.PositionId);
            EditJobTitle      = full.Title;
            EditJobLocation   = full.Location;
            EditJobVacancies  = full.Vacancies;
            EditJobIsOpen     = full.Status == JobOpeningStatus.Open;
        }
        else
        {
            _suppressJobPositionReload = true;
            EditJobDepartment = job.Department;
            _suppressJobPositionReload = false;
            await LoadEditJobPositionsAsync(EditJobDepartment);
            EditJobPosition = EditJobPositionOptions.FirstOrDefault(p => p.Title == job.Position);
            EditJobTitle      = job.Title;
            EditJobLocation   = job.Location;
            EditJobVacancies  = job.Vacancies;
            EditJobIsOpen     = job.Status == "Open";
        }

        IsEditJobModalOpen = true;
    }

    [RelayCommand] private void CloseEditJobModal() => IsEditJobModalOpen = false;

    private async Task LoadEditJobPositionsAsync(string departmentName)
    {
        EditJobPosition = null;
        EditJobPositionOptions.Clear();
        var dept = _departmentOptions.FirstOrDefault(d => d.Name == departmentName);
        if (dept is null)
            return;

        var positions = await _recruitmentService.GetPositionsByDepartmentAsync(dept.Id) ?? [];
        // The edit form follows the same rule: positions that arrive after EditJobDepartment has
        // moved on are discarded.
        if (EditJobDepartment != departmentName)
            return;

        foreach (var p in positions)
            EditJobPositionOptions.Add(p);
    }

    [RelayCommand]
    private async Task SaveEditJobAsync()
    {
        var dept = _departmentOptions.FirstOrDefault(d => d.Name == EditJobDepartment);
        var request = new UpdateJobOpeningDto(
            EditJobTitle, null, EditJobLocation, EditJobVacancies,
            EditJobIsOpen ? JobOpeningStatus.Open : JobOpeningStatus.Closed,
            dept?.Id, EditJobPosition?.Id, EditJobDepartment);

        var updated = await _recruitmentService.UpdateJobOpeningAsync(_editJobId, request);
        // On a null result the modal stays open and no toast is shown.
        if (updated is null) return;

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(
            NotificationKind.Success, "Job Opening Updated",
            $"\"{EditJobTitle}\" has been updated successfully.",
            null, TimeSpan.FromSeconds(4)));

        IsEditJobModalOpen = false;
        await LoadDashboardAsync();
        await LoadJobOpeningsAsync();
    }

    [RelayCommand]
    private async Task DeleteJobOpeningAsync(JobOpeningRecord job)
    {
        try
        {
            await _recruitmentService.DeleteJobOpeningAsync(job.Id);
        }
        catch
        {
            // Any failure ends the command with no toast and no reload.
            return;
        }

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(
            NotificationKind.Success, "Job Opening Deleted",
            $"\"{job.Title}\" has been deleted successfully.",
            null, TimeSpan.FromSeconds(4)));

        await LoadDashboardAsync();
        await LoadReferenceDataAsync();
        await LoadJobOpeningsAsync();
    }

    // ── Candidates ───────────────────────────────────────────

    public ObservableCollection<CandidateRecord> DisplayedCandidates { get; }
    public ObservableCollection<RcPageItem>      CandPageItems         { get; }

    public bool   CanGoNextCandPage => CandCurrentPage < CandTotalPages;
    public bool   CanGoPrevCandPage => CandCurrentPage > 1;

    [RelayCommand] private void CandNextPage() { if (CanGoNextCandPage) { CandCurrentPage++; } }
    [RelayCommand] private void CandPrevPage() { if (CanGoPrevCandPage) { CandCurrentPage--; } }
    [RelayCommand] private void CandGoToPage(int? page)
    {
        if (page is { } p && p >= 1 && p <= CandTotalPages) { CandCurrentPage = p; }
    }
    private void BuildCandPageItems()
    {
        CandPageItems.Clear();
        for (var i = 1; i <= CandTotalPages; i++)
            CandPageItems.Add(new RcPageItem(i, i == CandCurrentPage));
    }

    public ObservableCollection<RecruiterNoteItem> RecruiterNotes { get; }

    // ── Candidate detail ──────────────────────────────────────

    [RelayCommand]
    private async Task OpenCandidateDetailAsync(CandidateRecord candidate)
    {
        var full = await _recruitmentService.GetCandidateAsync(candidate.Id);
        if (full is null)
            return;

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
        IsCandidateDetailOpen = false;
        // Clears the pipeline card too, so a detail opened from a card does not leave it selected.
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
        SelectedPipelineCard = card;
        var full = await _recruitmentService.GetCandidateAsync(card.Id);
        if (full is null)
            return;

        SelectedCandidate = MapCandidateDetail(full);
        RecruiterNotes.Clear();
        if (!string.IsNullOrWhiteSpace(full.RecruiterNotes))
            RecruiterNotes.Add(new RecruiterNoteItem("Recruiter", DateTime.UtcNow, full.RecruiterNotes));
        NewRecruiterNote = string.Empty;
        IsPipelineProfileOpen = true;
    }

    [RelayCommand]
    private async Task AddRecruiterNoteAsync()
    {
        if (SelectedCandidate is null || string.IsNullOrWhiteSpace(NewRecruiterNote))
            return;

        // Notes are stored as one text block. Within this class, RecruiterNotes is only ever
        // filled with a single item. A new note is appended after a newline, so "Called" plus
        // "Sent offer" is sent as "Called\nSent offer".
        var request = new UpdateRecruiterNotesDto(
            RecruiterNotes.Count == 0
                ? NewRecruiterNote.Trim()
                : RecruiterNotes[0].Text + "\n" + NewRecruiterNote.Trim());

        var updated = await _recruitmentService.UpdateRecruiterNotesAsync(SelectedCandidate.Id, request);
        if (updated is null)
            return;

        RecruiterNotes.Clear();
        if (!string.IsNullOrWhiteSpace(updated.RecruiterNotes))
            RecruiterNotes.Add(new RecruiterNoteItem("Recruiter", DateTime.UtcNow, updated.RecruiterNotes));
        NewRecruiterNote = string.Empty;
    }

    // ── Pipeline Funnel ──────────────────────────────────────

    public ObservableCollection<PipelineBoardColumn>      PipelineColumns          { get; }
    public ObservableCollection<string>                   PipelineStageFilterOptions { get; }

    // Move Stage modal
    public ObservableCollection<InterviewerEmployeePick> MoveStageInterviewers { get; }
    public ObservableCollection<EmployeeSelectDto> AvailableInterviewerEmployees { get; }

    public List<string> PipelineStageOptions { get; }

    [RelayCommand]
    private void OpenMoveStageModal(PipelineCandidateCard card)
    {
        if (card is null)
            return;

        MoveStageCandidate = card;
        var idx = PipelineStageKeyToOptionIndex(card.CurrentStageKey);
        if (idx < 0)
            idx = 0;

        // Preselects the stage after the current one. An unknown stage key counts as the first
        // option, so the second option is offered. A candidate already at the last option keeps
        // the last option. For example, current index 2 gives option 3.
        MoveStageTargetStage = idx >= PipelineStageOptions.Count - 1
            ? PipelineStageOptions[^1]
            : PipelineStageOptions[idx + 1];

        MoveStageNotes = string.Empty;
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

        var request = new TransitionRecruitmentStageDto
        {
            Stage = ToApiStage(MoveStageTargetStage),
            Notes = string.IsNullOrWhiteSpace(MoveStageNotes) ? null : MoveStageNotes.Trim(),
            InterviewerEmployeeIds = MoveStageInterviewers.Count == 0
                ? null
                : MoveStageInterviewers.Select(x => x.EmployeeId).ToList(),
            SendEmailNotification = MoveStageNotifyCandidate
        };

        // A null result keeps the modal open and skips the reload.
        var result = await _recruitmentService.TransitionStageAsync(MoveStageCandidate.Id, request);
        if (result is null)
            return;

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(
            NotificationKind.Success, "Stage Moved",
            $"{MoveStageCandidate.Name} moved to {MoveStageTargetStage}.",
            null, TimeSpan.FromSeconds(4)));

        IsMoveStageModalOpen = false;
        await LoadPipelineAsync();
        await LoadCandidateStatsAsync();
        await LoadCandidatesAsync();
    }

    [RelayCommand]
    private void RemoveMoveStageInterviewer(InterviewerEmployeePick pick)
    {
        MoveStageInterviewers.Remove(pick);
    }

    // ── Interview Management ─────────────────────────────────

    public ObservableCollection<InterviewRecord> DisplayedInterviews { get; }
    public ObservableCollection<string>           IntStatusOptions    { get; }
    public ObservableCollection<string>           IntTypeOptions      { get; }
    public ObservableCollection<string>           IntJobOptions       { get; }
    public ObservableCollection<RcPageItem>       IntPageItems        { get; }

    // Schedule form
    public ObservableCollection<ScheduleApplicationOption> ScheduleApplicationOptions { get; }
    public List<string>   InterviewTypeOptions   { get; }
    public ObservableCollection<InterviewerEmployeePick> SchedInterviewEmployeeChips { get; }
    public ObservableCollection<string> TimeSlots { get; }
    public ObservableCollection<string> SchedJobTitleOptions { get; }

    [RelayCommand]
    private void RemoveSchedInterviewer(InterviewerEmployeePick pick) => SchedInterviewEmployeeChips.Remove(pick);

    private void BuildTimeSlots()
    {
        TimeSlots.Clear();
        // Builds 24 half-hour slots from 08:00 AM to 07:30 PM. Hours after 12 are shifted down, so
        // h = 13 becomes "01:00 PM" and h = 12 stays "12:00 PM".
        for (var h = 8; h < 20; h++)
        {
            for (var m = 0; m < 60; m += 30)
            {
                var displayHour = h > 12 ? h - 12 : (h == 0 ? 12 : h);
                var period = h < 12 ? "AM" : "PM";
                TimeSlots.Add($"{displayHour:D2}:{m:D2} {period}");
            }
        }
    }

    public bool CanGoNextIntPage => IntCurrentPage < IntTotalPages;
    public bool CanGoPrevIntPage => IntCurrentPage > 1;

    [RelayCommand] private void IntNextPage() { if (CanGoNextIntPage) { IntCurrentPage++; } }
    [RelayCommand] private void IntPrevPage() { if (CanGoPrevIntPage) { IntCurrentPage--; } }
    [RelayCommand] private void IntGoToPage(int? page)
    {
        if (page is { } p && p >= 1 && p <= IntTotalPages) { IntCurrentPage = p; }
    }
    private void BuildIntPageItems()
    {
        IntPageItems.Clear();
        for (var i = 1; i <= IntTotalPages; i++)
            IntPageItems.Add(new RcPageItem(i, i == IntCurrentPage));
    }
}
