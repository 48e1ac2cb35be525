using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Client.Helpers;
using HRSystem.Client.Messages;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Framework;

namespace HRSystem.Client.ViewModels.Pages;

public partial class RecruitmentViewModel : ObservableObject, IRefreshable
{
    [RelayCommand]
    private async Task OpenScheduleInterviewAsync()
    {
        ScheduleApplicationOptions.Clear();
        // Only the first 100 candidates, across all stages, dates and jobs, are offered for
        // scheduling.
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
                // Hired candidates cannot be scheduled, so they never appear as options.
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

        // With nothing to schedule, the dialog is not opened at all.
        if (ScheduleApplicationOptions.Count == 0)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage(ResLocal("Rc_ScheduleInterviewTitle"), ResLocal("Rc_NoSchedulableCandidates")));
            return;
        }

        SchedSelectedApplication = ScheduleApplicationOptions.FirstOrDefault();
        SchedInterviewTitle = string.Empty;
        SchedInterviewType = "Online";
        SchedMeetingLink = string.Empty;
        SchedDate = DateTime.Today;
        SchedStartTime = TimeSlots.FirstOrDefault() ?? "09:00 AM";
        // The end defaults to the second slot. With a single slot it equals the start, and
        // confirming then stretches it to one hour.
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
        if (SchedSelectedApplication == null || !SchedDate.HasValue)
        {
            return;
        }

        // A blank start is treated as 09:00 AM, matching the default used when opening.
        string startTok = string.IsNullOrWhiteSpace(SchedStartTime) ? "09:00 AM" : SchedStartTime;
        DateTime startLocal = CombineLocalDateTime(SchedDate.Value, startTok);
        // CombineLocalDateTime gives wall-clock time on the picked date. It is sent as UTC.
        DateTime scheduledAtUtc = startLocal.ToUniversalTime();
        DateTime endUtc;
        if (!string.IsNullOrWhiteSpace(SchedEndTime))
        {
            DateTime endLocal = CombineLocalDateTime(SchedDate.Value, SchedEndTime!);
            endUtc = endLocal.ToUniversalTime();
            // An end that is not after the start becomes start plus one hour. For example, a 10:00
            // start with a 09:30 end gives 11:00.
            if (endUtc <= scheduledAtUtc)
            {
                endUtc = scheduledAtUtc.AddHours(1);
            }
        }
        else
        {
            endUtc = scheduledAtUtc.AddHours(1);
        }

        // The single picker and the chips can name the same person, so ids are merged and
        // deduplicated. An empty result is sent as null, not an empty list.
        List<Guid> extraInterviewers = new List<Guid>();
        if (SchedInterviewerEmployee != null)
        {
            extraInterviewers.Add(SchedInterviewerEmployee.Id);
        }

        foreach (InterviewerEmployeePick chip in SchedInterviewEmployeeChips)
        {
            extraInterviewers.Add(chip.EmployeeId);
        }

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
        // On failure the dialog stays open with everything the user entered.
        if (!created.HasValue)
        {
            return;
        }

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(NotificationKind.Success, "Interview Scheduled", "Interview scheduled for " + SchedSelectedApplication.CandidateName + ".", null, TimeSpan.FromSeconds(4)));
        IsScheduleInterviewOpen = false;
        // Chips are cleared only after success, so a failed attempt keeps the picked interviewers.
        SchedInterviewEmployeeChips.Clear();
        await LoadDashboardAsync();
        await LoadInterviewsAsync();
    }

    [RelayCommand]
    private void OpenCompleteInterview(InterviewRecord? row)
    {
        if (row == null || !row.IsScheduled)
        {
            return;
        }

        // Guid.Empty marks "no interview targeted", and the confirm step checks for it.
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

        decimal? score = null;
        // The rating is parsed in the current culture, so "4,5" and "4.5" parse differently by
        // locale. Text that does not parse is sent as no score, without a message.
        if (!string.IsNullOrWhiteSpace(CompleteRatingText)
            && decimal.TryParse(CompleteRatingText.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out decimal parsed))
        {
            score = parsed;
        }

        CompleteRecruitmentInterviewDto dto = new CompleteRecruitmentInterviewDto(
            string.IsNullOrWhiteSpace(CompleteFeedbackText) ? null : CompleteFeedbackText.Trim(),
            score);

        if (!await _recruitmentService.CompleteInterviewAsync(_completeInterviewTargetId, dto))
        {
            return;
        }

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(NotificationKind.Success, "Interview Completed", "Interview feedback has been recorded.", null, TimeSpan.FromSeconds(4)));
        IsCompleteInterviewOpen = false;
        // Reset so a repeated confirm does nothing until another interview is opened.
        _completeInterviewTargetId = Guid.Empty;
        await LoadDashboardAsync();
        await LoadInterviewsAsync();
    }

    [RelayCommand]
    private async Task CancelInterviewAsync(InterviewRecord? row)
    {
        if (row == null || !row.IsScheduled)
        {
            return;
        }

        // Nothing is sent unless the user answers Yes.
        if (MessageBox.Show($"Cancel the scheduled interview for \"{row.CandidateName}\"?", "Cancel interview", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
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
            // A TenantException is shown as an authentication problem. An empty message falls back
            // to a generic sign-in text.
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
    /// With zero pages both flags are false, because the current page is at least 1 and never below
    /// the total.
    /// </summary>
    public bool CanGoNextHiredPage => HiredCurrentPage < HiredTotalPages;
    public bool CanGoPrevHiredPage => HiredCurrentPage > 1;

    [RelayCommand]
    private void HiredNextPage()
    {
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
        // Null or out-of-range page numbers are ignored and the current page is kept.
        if (page.HasValue && page >= 1 && page <= HiredTotalPages)
        {
            HiredCurrentPage = page.Value;
        }
    }

    private void BuildHiredPageItems()
    {
        HiredPageItems.Clear();
        // One item per page, with the current one marked. Zero total pages leaves the list empty.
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

        // Checked here so an already sent or completed candidate gets a dialog instead of a server
        // call.
        if (!row.CanSendToHr)
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Send to HR", "This candidate is not in a state that can be sent to HR (already sent or completed)."));
            return;
        }

        try
        {
            RecruitmentCandidateDetailsDto? result = await _recruitmentService.SendToHrAsync(row.Id);
            if (result == null)
            {
                // A null result counts as failure, and no reload follows.
                WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage("Send to HR", "The server returned an empty response. Please try again."));
                return;
            }

            WeakReferenceMessenger.Default.Send(new ShowToastMessage(
                NotificationKind.Success,
                "Sent to HR",
                row.Name + " has been sent to HR.",
                null,
                TimeSpan.FromSeconds(4)));
            // Metrics, the hired list and the dashboard are reloaded so the row's new state and
            // the counts agree.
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

        // The Hired panel requires the candidate to have been sent to HR first.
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
        // This path checks only IsHiredStage. No CanConvertToEmployee check is made before the
        // call.
        if (SelectedCandidate == null || !SelectedCandidate.IsHiredStage)
            return;
        await ConvertToEmployeeByIdAsync(SelectedCandidate.Id, SelectedCandidate.Name);
    }

    /// <summary>
    /// Shared by both convert commands. Every outcome ends in a toast or a dialog except
    /// ApiException.
    /// </summary>
    private async Task ConvertToEmployeeByIdAsync(Guid applicationId, string candidateName)
    {
        try
        {
            HRSystem.Application.DTOs.EmployeeDto? created = await _recruitmentService.ConvertToEmployeeAsync(applicationId);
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

    public ObservableCollection<string> DepartmentOptions { get; }
    public ObservableCollection<string> CandJobOptions { get; }

    public ObservableCollection<string> NewCandSkills { get; }

    [RelayCommand]
    private void AddSkill()
    {
        // Duplicates are compared after trimming and case-sensitively, so "SQL" and "sql" can both
        // be added.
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
        // A null or absent skill removes nothing.
        NewCandSkills.Remove(skill!);
    }

    /// <summary>
    /// Dynamic rows for the Experience tab (Title + Company + Period per entry).
    /// </summary>
    public ObservableCollection<NewExpEntry> NewCandExperience { get; }

    [RelayCommand]
    private void AddExperience()
    {
        string title = NewExpTitle.Trim();
        string company = NewExpCompany.Trim();
        // An entry needs a title or a company. The missing one is shown as a dash, and the period
        // may be empty.
        if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(company))
        {
            return;
        }

        NewCandExperience.Add(new NewExpEntry(
            string.IsNullOrEmpty(title) ? "—" : title,
            string.IsNullOrEmpty(company) ? "—" : company,
            NewExpPeriod.Trim()));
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
        // Index 0 of the job options is the localized "All" placeholder, so the first real job is
        // preselected.
        NewCandJob = CandJobOptions.Skip(1).FirstOrDefault() ?? "";
        NewCandNotes = string.Empty;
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
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Select CV / Resume",
            Filter = "Documents (*.pdf;*.doc;*.docx)|*.pdf;*.doc;*.docx|All files (*.*)|*.*"
        };

        if (dlg.ShowDialog() == true)
        {
            // Only the local path is kept here. Uploading waits until the candidate is confirmed.
            NewCandCvLink = dlg.FileName;
        }
    }

    /// <summary>
    /// Resolves the CV stored on the DTO: keeps existing <c>http(s)</c> URLs, otherwise uploads a picked file to storage.
    /// </summary>
    private async Task<string?> ResolveCvUrlForCreateAsync()
    {
        // Returns null both for "no CV" and for a failed lookup or upload. Callers tell these
        // apart by whether the field was blank.
        string raw = NewCandCvLink.Trim();
        if (string.IsNullOrEmpty(raw))
        {
            return null;
        }

        // Links that are already http or https are passed through and not uploaded.
        if (raw.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || raw.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return raw;
        }

        if (!File.Exists(raw))
        {
            WeakReferenceMessenger.Default.Send(new ShowErrorDialogMessage(
                "CV",
                "The selected CV file could not be found. Please choose the file again."));
            return null;
        }

        // Picked files go under the "recruitment/cvs" storage folder. A blank URL back is treated
        // as a failed upload.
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

    [RelayCommand]
    private async Task ConfirmAddCandidateAsync()
    {
        string candidateEmail = NewCandEmail.Trim();
        string candidateFullName = NewCandName.Trim();
        // The CV is resolved before the name and email checks, so a picked file is uploaded even
        // when the form then stops on a blank name or email.
        string? overrideCvUrl = await ResolveCvUrlForCreateAsync();
        // A null CV URL alongside a non-blank CV field means resolution failed and already showed
        // its dialog, so the form stays open. A blank field gives null and is allowed.
        if (candidateFullName.Length == 0 || candidateEmail.Length == 0
            || (overrideCvUrl is null && !string.IsNullOrWhiteSpace(NewCandCvLink)))
        {
            return;
        }

        // Build RecruitmentExperienceDto list from NewCandExperience
        List<RecruitmentExperienceDto>? experience = null;
        // If title or company text is typed but never added as a row, an empty list is sent, not
        // null. That typed text itself is not included.
        if (NewCandExperience.Count > 0 || NewExpTitle.Trim().Length > 0 || NewExpCompany.Trim().Length > 0)
        {
            experience = NewCandExperience.Select(e => new RecruitmentExperienceDto
            {
                JobTitle = e.Title,
                CompanyName = e.Company,
                DurationText = e.Period
            }).ToList();
        }

        // Build skills list
        List<string>? skills = NewCandSkills.Count > 0 ? NewCandSkills.ToList() : null;
        decimal? expectedSalaryMin = null;
        decimal? expectedSalaryMax = null;
        // Salaries are parsed in the current culture. Blank or unparseable text becomes null, and
        // min is not compared with max.
        if (decimal.TryParse(NewCandSalaryMin, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal minSalary))
        {
            expectedSalaryMin = minSalary;
        }

        if (decimal.TryParse(NewCandSalaryMax, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal maxSalary))
        {
            expectedSalaryMax = maxSalary;
        }

        CreateCandidateDto dto = new CreateCandidateDto
        {
            FullName = candidateFullName,
            Email = candidateEmail,
            Phone = string.IsNullOrWhiteSpace(NewCandPhone) ? null : NewCandPhone.Trim(),
            JobPostingId = GuidOrNull(NewCandJobPostingId),
            RecruitmentSource = NewCandSource,
            CurrentCompany = string.IsNullOrWhiteSpace(NewCandCurrentCompany) ? null : NewCandCurrentCompany.Trim(),
            CvUrl = overrideCvUrl,
            LinkedInUrl = string.IsNullOrWhiteSpace(NewCandLinkedIn) ? null : NewCandLinkedIn.Trim(),
            ExpectedSalaryMin = expectedSalaryMin,
            ExpectedSalaryMax = expectedSalaryMax,
            Skills = skills,
            Experience = experience,
            Notes = string.IsNullOrWhiteSpace(NewCandNotes) ? null : NewCandNotes.Trim()
        };

        Guid? createdId = await _recruitmentService.CreateCandidateAsync(dto);
        if (!createdId.HasValue)
        {
            return;
        }

        WeakReferenceMessenger.Default.Send(new ShowToastMessage(NotificationKind.Success, "Candidate Added", "New candidate added to the recruitment pipeline.", null, TimeSpan.FromSeconds(4)));
        IsAddCandidateOpen = false;
        await LoadCandidatesAsync();
        await LoadHiredAsync();
        await LoadDashboardAsync();

        // After the reload, the new card is selected from the Applied column. If it is not on the
        // board, the selection becomes null.
        PipelineBoardColumn? appliedCol = PipelineColumns.FirstOrDefault(col => string.Equals(col.StageKey, "Applied", StringComparison.Ordinal));
        PipelineBoardCandidateCard? card = appliedCol?.Candidates.FirstOrDefault(c => c.Id == createdId.Value);
        SelectedCandidate = card;
    }

    #endregion

    // ─── Shared option lists ─────────────────────────────────────────────────

    public ObservableCollection<string> StageOptions { get; }
    public ObservableCollection<string> CandDateOptions { get; }
    public List<string> CandSourceOptions { get; }

    /// <summary>Rebuilds the localized option lists, column names and pagination labels after a language change.</summary>
    public void RefreshLocalized()
    {
        // The flag stays set while filters are reassigned below, and the finally block clears it
        // even if a step throws.
        _refreshingLocalized = true;
        try
        {
            // ── Rebuild option collections that are created once in the constructor ──
            RebuildOptions(IntStatusOptions, new[] { L("Rc_FilterAllStatuses"), L("Rc_FilterScheduled"), L("Rc_FilterCompleted"), L("Rc_FilterCancelled") });
            // Each filter is restored from its stored key, not its old text, because the text
            // changes with the language.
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
                // Only the placeholder at index 0 is localized. The remaining entries are job
                // titles and are kept as they are.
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
            // Columns are immutable records, so each is replaced by a copy with the new name, in
            // the same order.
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
            CandPaginationInfo  = string.Format(L("Rc_PaginationPage"), CandCurrentPage, CandTotalPages);
            IntPaginationInfo   = string.Format(L("Rc_PaginationShowing"),
                (IntCurrentPage - 1) * PageSize + 1,
                Math.Min((IntCurrentPage - 1) * PageSize + PageSize, _intTotalCount),
                _intTotalCount, L("Rc_UnitInterviews"));
            // For example, page 3 with a page size of 10 and 25 items shows 21 to 25 of 25. Jobs
            // and interviews use the same arithmetic.
            HiredPaginationInfo = string.Format(L("Rc_PaginationShowing"),
                (HiredCurrentPage - 1) * PageSize + 1,
                Math.Min((HiredCurrentPage - 1) * PageSize + PageSize, _hiredPagedTotalCount),
                _hiredPagedTotalCount, L("Rc_UnitCandidates"));

            // ── KPI section header ───────────────────────────────────────
            ActiveOpeningsLabel = L("Rc_ActiveOpeningsLabel");

            // These labels are computed, so they need an explicit change notification.
            OnPropertyChanged(nameof(TabTitle));
            OnPropertyChanged(nameof(TabSubtitle));
        }
        finally
        {
            _refreshingLocalized = false;
        }
    }

    /// <summary>
    /// Filled in place so bound controls keep the same collection instance.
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

    private string KeyToIntTypeDisplay(string key) => key switch
    {
        "Online" => L("Rc_FilterOnline"),
        "OnSite" => L("Rc_FilterOnSite"),
        _        => L("Rc_FilterAllTypes"),
    };

    /// <summary>
    /// These keys contain spaces, unlike the stage keys used for the pipeline columns.
    /// </summary>
    private string KeyToPipelineStageDisplay(string key) => key switch
    {
        "Applied"             => L("Rc_FilterApplied"),
        "Screening"           => L("Rc_FilterScreening"),
        "Technical Interview" => L("Rc_FilterTechnicalInterview"),
        "HR Interview"        => L("Rc_FilterHRInterview"),
        _                     => L("Rc_FilterAllStages"),
    };

    private string KeyToCandStageDisplay(string key) => key switch
    {
        "Applied"   => L("Rc_FilterApplied"),
        "Screening" => L("Rc_FilterScreening"),
        "Interview" => L("Rc_FilterInterview"),
        "Offer"     => L("Rc_FilterOffer"),
        "Hired"     => L("Rc_FilterHired"),
        _           => L("Rc_FilterAll"),
    };

    private string KeyToCandDateDisplay(string key) => key switch
    {
        "Last 7 Days"  => L("Rc_FilterLast7Days"),
        "Last 30 Days" => L("Rc_FilterLast30Days"),
        "Last 90 Days" => L("Rc_FilterLast90Days"),
        _              => L("Rc_FilterAll"),
    };

    /// <summary>
    /// Unknown keys give -1.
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

}
