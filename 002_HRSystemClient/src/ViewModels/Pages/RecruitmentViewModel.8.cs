using System.Text.Json;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using Microsoft.Win32;

namespace HRSystem.Client.ViewModels.Pages;

public partial class RecruitmentViewModel : ObservableObject, IRefreshable
{
    private static readonly string[] s_intStatusKeys = { "", "Scheduled", "Completed", "Cancelled" };
    private static readonly string[] s_intTypeKeys = { "", "Online", "OnSite" };
    private static readonly string[] s_pipelineKeys = { "", "Applied", "Screening", "Technical Interview", "HR Interview" };
    private static readonly string[] s_candStageKeys = { "All", "Applied", "Screening", "Interview", "Offer", "Hired" };
    private static readonly string[] s_candDateKeys = { "All", "Last 7 Days", "Last 30 Days", "Last 90 Days" };

    [RelayCommand]
    private async Task ConfirmAddCandidateAsync()
    {
        // A second click while a save is in flight is ignored, and so is a blank name; neither
        // shows any message.
        if (IsAddingCandidate || string.IsNullOrWhiteSpace(NewCandName)) return;
        (Guid JobOpeningId, string Title) selected = _jobOpeningPickList.FirstOrDefault(j => j.Title == NewCandJob);
        // If no pick-list title matches NewCandJob, FirstOrDefault returns the default tuple with
        // an empty Guid, so nothing is sent.
        if (selected.JobOpeningId == default || selected.JobOpeningId == Guid.Empty) return;
        IsAddingCandidate = true;
        try
        {
            string? resolvedCvUrl = null;
            if (!string.IsNullOrWhiteSpace(NewCandCvLink))
            {
                resolvedCvUrl = await ResolveCvUrlForCreateAsync();
                // A null result means the CV link could not be resolved, so the whole add is
                // abandoned; the finally block still clears IsAddingCandidate.
                if (resolvedCvUrl is null) return;
            }

            // Empty skill and experience lists are sent as null rather than as empty lists.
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

            // Blank or unparseable salary text, read in the current culture, becomes null rather
            // than zero.
            decimal? salaryMin = decimal.TryParse(NewCandSalaryMin, out decimal sMin) ? sMin : null;
            decimal? salaryMax = decimal.TryParse(NewCandSalaryMax, out decimal sMax) ? sMax : null;

            var createDto = new CreateRecruitmentApplicationDto(
                JobOpeningId: selected.JobOpeningId,
                FullName: NewCandName.Trim(),
                Email: string.IsNullOrWhiteSpace(NewCandEmail) ? "unknown@local" : NewCandEmail.Trim(),
                PhoneNumber: string.IsNullOrWhiteSpace(NewCandPhone) ? null : NewCandPhone.Trim(),
                LinkedInUrl: string.IsNullOrWhiteSpace(NewCandLinkedIn) ? null : NewCandLinkedIn.Trim(),
                PortfolioUrl: null,
                GithubUrl: null,
                PreferredLocation: null,
                Skills: skills,
                Experience: experience,
                Education: null,
                YearsOfExperience: new decimal(3),
                AvatarColor: "#3B82F6",
                Source: string.IsNullOrWhiteSpace(NewCandSource) ? null : NewCandSource,
                CurrentCompany: string.IsNullOrWhiteSpace(NewCandCurrentCompany) ? null : NewCandCurrentCompany,
                SalaryMin: salaryMin,
                SalaryMax: salaryMax,
                CvUrl: resolvedCvUrl,
                TenantIds: null,
                Notes: string.IsNullOrWhiteSpace(NewCandNotes) ? null : NewCandNotes.Trim());

            RecruitmentCandidateDetailDto? result = await _recruitmentService.CreateApplicationAsync(createDto);
            if (result is not null)
            {
                WeakReferenceMessenger.Default.Send(new ShowToastMessage(
                    NotificationKind.Success,
                    "Candidate Added",
                    $"{NewCandName} has been added successfully.",
                    null,
                    TimeSpan.FromSeconds(4)));
                IsAddCandidateOpen = false;
                // The page is reset before reloading so the list reloads from the first page.
                CandCurrentPage = 1;
                // The stats, candidate list and pipeline are reloaded one after another, not in
                // parallel.
                await LoadCandidateStatsAsync();
                await LoadCandidatesAsync();
                await LoadPipelineAsync();
            }
        }
        catch (ApiException) { }
        catch (TenantException ex)
        {
            // An empty exception message is replaced by a session-expiry hint.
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

public record PipelineStageItem(string Name, int Count, bool IsActive, string Color);

public record ActiveJobItem(string Title, string Department, int Applicants, string DaysOpen, string Status)
{
    /// <summary>
    /// This is an exact, case-sensitive match on the status text.
    /// </summary>
    public bool IsDelayed => Status == "Delayed";
}
