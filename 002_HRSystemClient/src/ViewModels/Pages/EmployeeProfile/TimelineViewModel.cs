/*
 * Turns an employee record into a timeline of employment events and a review-progress summary for
 * a profile page. ApplyFromDto stores the record, sets leave days, then rebuilds the timeline list
 * and the progress properties from it. The constructor registers a language-change handler that
 * re-runs ApplyFromDto with the stored record, so all localized labels are rebuilt in the new
 * language. Before the first ApplyFromDto call, a language change does nothing. Labels come from
 * application resources through Res.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

public partial class TimelineViewModel : ObservableObject
{
    /// <summary>
    /// Held only so the language-change handler can rebuild from the latest record; null until
    /// ApplyFromDto first runs.
    /// </summary>
    private EmployeeDto? _lastDto;

    [ObservableProperty]
    private double _nextReviewProgress;

    [ObservableProperty]
    private int _leaveDays;

    [ObservableProperty]
    private int _directReports;

    /// <summary>
    /// Falls back to the key itself when the resource is missing or not a string, so the UI shows
    /// the key instead of a blank.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current.Resources[key] as string ?? key;

    public TimelineViewModel()
    {
        // The lambda is static and receives the instance as a parameter, so it captures nothing
        // itself.
        LocalizationManager.AddWeakLanguageChangedHandler(this, static self =>
        {
            if (self._lastDto is not null)
                self.ApplyFromDto(self._lastDto);
        });
    }

    /// <summary>
    /// This English default is replaced by a localized label on the first apply.
    /// </summary>
    [ObservableProperty]
    private string _progressStatus = "On Track";

    public System.Collections.ObjectModel.ObservableCollection<TimelineItem> TimelineItems { get; } = [];

    [ObservableProperty]
    private string _nextReviewDate = string.Empty;

    [ObservableProperty]
    private string _nextReviewDaysLeft = string.Empty;

    public void ApplyFromDto(EmployeeDto dto)
    {
        _lastDto = dto;
        LeaveDays = dto.AnnualLeaveDays ?? 0;
        BuildTimeline(dto);
        BuildProgressInfo(dto);
    }

    private void BuildTimeline(EmployeeDto dto)
    {
        // Cleared first so repeated applies, including language changes, don't duplicate entries;
        // items are then added newest first.
        TimelineItems.Clear();

        // Active for employees who are still with the company
        if (dto.EmploymentStatus is EmploymentStatus.Active or EmploymentStatus.Probation or EmploymentStatus.OnLeave)
        {
            // One decimal place, so 4.46 years shows as "4.5".
            var activeLabel = dto.YearsOfService is null
                ? Res("Profile_Active")
                : $"{dto.YearsOfService:F1} {Res("Profile_YearsTenure")}";
            TimelineItems.Add(new TimelineItem(Res("Profile_Present"), activeLabel, Description: null, ReasonLabel: null, true));
        }

        // Terminated
        if (dto.TerminationDate is not null)
        {
            // The final flag is true only when the status is Terminated, so a termination date on
            // another status still appears but unflagged.
            TimelineItems.Add(new TimelineItem(
                Res("Profile_Terminated"),
                dto.TerminationDate.Value.ToString("MMM dd, yyyy"),
                Description: null,
                ReasonLabel: dto.TerminationReason,
                dto.EmploymentStatus == EmploymentStatus.Terminated));
        }

        // Probation end
        if (dto.ProbationEndDate is not null && dto.ProbationEndDate >= dto.HireDate)
        {
            // With a null hire date the lifted >= comparison is false, so no probation entry is
            // added.
            TimelineItems.Add(new TimelineItem(
                Res("Profile_ProbationEnd"),
                dto.ProbationEndDate.Value.ToString("MMM dd, yyyy"),
                Description: null, ReasonLabel: null, false));
        }

        // Hire date (always last — oldest event at the bottom)
        if (dto.HireDate is not null)
        {
            TimelineItems.Add(new TimelineItem(
                Res("Profile_JoinedCompany"),
                dto.HireDate.Value.ToString("MMM dd, yyyy"),
                Description: null, ReasonLabel: null, false));
        }
    }

    private void BuildProgressInfo(EmployeeDto dto)
    {
        // No more reviews for resigned/terminated
        if (dto.EmploymentStatus is EmploymentStatus.Terminated or EmploymentStatus.Resigned)
        {
            ProgressStatus = Res("Profile_Completed");
            NextReviewProgress = 1.0;
            NextReviewDate = "—";
            NextReviewDaysLeft = Res("Profile_NotApplicable");
            return;
        }

        // Probation: show days until probation ends
        if (dto.EmploymentStatus == EmploymentStatus.Probation && dto.ProbationEndDate.HasValue)
        {
            // Without a hire date a 90-day probation is assumed and elapsed is 0, giving progress
            // 0. Example: 90 total days with 45 elapsed gives 0.5.
            var totalProbationDays = dto.HireDate.HasValue
                ? (dto.ProbationEndDate.Value.ToDateTime(TimeOnly.MinValue) - dto.HireDate.Value.ToDateTime(TimeOnly.MinValue)).TotalDays
                : 90;
            var elapsedDays = dto.HireDate.HasValue
                ? (DateTime.Today - dto.HireDate.Value.ToDateTime(TimeOnly.MinValue)).TotalDays
                : 0;
            var progress = totalProbationDays > 0 ? Math.Clamp(elapsedDays / totalProbationDays, 0, 1) : 0;
            // Overdue probation shows 0 days rather than a negative count.
            var daysLeft = (int)Math.Max(0, (dto.ProbationEndDate.Value.ToDateTime(TimeOnly.MinValue) - DateTime.Today).TotalDays);

            ProgressStatus = Res("Profile_Probation");
            NextReviewProgress = progress;
            NextReviewDate = dto.ProbationEndDate.Value.ToString("MMM yyyy");
            NextReviewDaysLeft = $"{daysLeft} {Res("Profile_DaysUntilProbationReview")}";
            return;
        }

        // Active: next annual anniversary review
        ProgressStatus = Res("Profile_OnTrack");
        var hireDate = dto.HireDate?.ToDateTime(TimeOnly.MinValue);

        if (hireDate is not null)
        {
            // The anniversary in the current year. If it is today or already past, it moves to
            // next year, so daysLeft is always at least 1.
            var nextReview = hireDate.Value.Date.AddYears(DateTime.Today.Year - hireDate.Value.Year);
            if (nextReview <= DateTime.Today)
                nextReview = nextReview.AddYears(1);

            var daysLeft = (int)(nextReview - DateTime.Today).TotalDays;
            // Example: 101 days left gives 1 - 101/365 ≈ 0.72. A 366-day gap in leap years goes
            // negative and is clamped to 0.
            var progress = 1.0 - (daysLeft / 365.0);

            NextReviewProgress = Math.Clamp(progress, 0, 1);
            NextReviewDate = nextReview.ToString("MMM yyyy");
            NextReviewDaysLeft = $"{daysLeft} {Res("Profile_DaysUntilReview")}";
        }
        else
        {
            NextReviewProgress = 0;
            NextReviewDate = "—";
            NextReviewDaysLeft = Res("Profile_NoHireDateSet");
        }
    }
}
