/*
 * Runs the recruitment side of the HR system: job openings, candidate applications, interviews,
 * the stage pipeline and the hand-off of hires to employee records. Each public method loads
 * entities through a repository and checks its rules in order, returning the first broken one as a
 * Result failure. Most writes then re-read the record, so callers get the mapped DTO with its
 * joined data. Reaching Hired starts onboarding at Pending; MarkSentToHrAsync moves it to
 * InProgress, and ConvertToEmployeeAsync creates the employee and sets Completed. A scheduled
 * interview blocks the Offer and Hired stages until it is completed or cancelled, and shared
 * private helpers build the labels, avatar colors and interviewer summaries the lists show.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Job openings, candidates' applications, interviews, the pipeline and hires. Rules and missing
/// records come back as Result failures; repositories save each write at once.
/// </summary>
public class RecruitmentService : IRecruitmentService
{
    /// <summary>
    /// Row cap for both the dashboard's active-job list and its upcoming-interview list.
    /// </summary>
    private const int DashboardTake = 5;
    /// <summary>
    /// Length in days of the upcoming window; the dashboard's interview list and its interview
    /// count use the same window, so they agree apart from the list's row cap.
    /// </summary>
    private const int UpcomingDays = 7;
    /// <summary>
    /// A hire counts as new on the dashboard when HiredAt falls within this many days before now.
    /// </summary>
    private const int NewHireDays = 30;

    /// <summary>
    /// Fallback palette for candidates with no stored avatar color; AvatarColor picks an entry from
    /// the name, so the same name always gets the same color.
    /// </summary>
    private static readonly string[] AvatarColors =
        ["#3B82F6", "#8B5CF6", "#EC4899", "#F59E0B", "#10B981", "#EF4444", "#06B6D4", "#6366F1"];

    /// <summary>
    /// Repositories for the three recruitment entities, plus lookups for departments, positions and
    /// employees; the employee repository also resolves interviewer ids.
    /// </summary>
    private readonly IJobOpeningRepository _jobRepository;
    private readonly IRecruitmentApplicationRepository _applicationRepository;
    private readonly IRecruitmentInterviewRepository _interviewRepository;
    private readonly IDepartmentRepository _departmentRepository;
    private readonly IPositionRepository _positionRepository;
    private readonly IEmployeeRepository _employeeRepository;
    /// <summary>
    /// Conversion creates employees through this service rather than the repository, so a converted
    /// hire goes through the same path as any other new employee.
    /// </summary>
    private readonly IEmployeeService _employeeService;
    /// <summary>
    /// Sends the optional stage-update email to candidates.
    /// </summary>
    private readonly IEmailService _emailService;
    private readonly ILogger<RecruitmentService> _logger;

    public RecruitmentService(
        IJobOpeningRepository jobRepository,
        IRecruitmentApplicationRepository applicationRepository,
        IRecruitmentInterviewRepository interviewRepository,
        IDepartmentRepository departmentRepository,
        IPositionRepository positionRepository,
        IEmployeeRepository employeeRepository,
        IEmployeeService employeeService,
        IEmailService emailService,
        ILogger<RecruitmentService> logger)
    {
        _jobRepository = jobRepository;
        _applicationRepository = applicationRepository;
        _interviewRepository = interviewRepository;
        _departmentRepository = departmentRepository;
        _positionRepository = positionRepository;
        _employeeRepository = employeeRepository;
        _employeeService = employeeService;
        _emailService = emailService;
        _logger = logger;
    }

    // ─── Dashboard ─────────────────────────────────────────────────────────────

    public async Task<Result<RecruitmentDashboardDto>> GetDashboardAsync()
    {
        // Read once so the upcoming-interview list, its count and the new-hire cutoff share one
        // reference time.
        var now = DateTime.UtcNow;
        var openJobs = (await _jobRepository.FindAsync(j => j.Status == JobOpeningStatus.Open)).Count;
        var byStage = await _applicationRepository.GetCountsByStageAsync();
        // One entry per stage in enum order, including stages with no applications:
        // GetValueOrDefault gives 0 for a missing stage and the flag is then false, so the chart
        // always has every stage.
        var stages = Enum.GetValues<RecruitmentApplicationStage>()
            .Select(s => new RecruitmentPipelineStageDto(RecruitmentLabels.Stage(s), byStage.GetValueOrDefault(s),
                byStage.GetValueOrDefault(s) > 0, StageColor(s)))
            .ToList();

        // At most DashboardTake open jobs; their applicant counts come from one batched query, and
        // a job with no applications is absent from the map and shows 0.
        var activeJobs = await _jobRepository.GetOpenJobsForDashboardAsync(DashboardTake);
        var counts = await _jobRepository.GetApplicantCountsAsync(activeJobs.Select(j => j.Id).ToList());
        // Jobs with neither a linked department nor a non-blank department name show a dash.
        var jobRows = activeJobs.Select(j => new RecruitmentActiveJobDto(j.Title, DepartmentDisplay(j) ?? "—",
                counts.GetValueOrDefault(j.Id), DaysLabel(DaysOpen(j)), j.Status.ToString()))
            .ToList();

        // Interviews starting between now and UpcomingDays ahead, capped at DashboardTake and
        // loaded with their applications and job openings for the names and titles below.
        var upcoming = await _interviewRepository.GetInRangeWithApplicationsAsync(now, now.AddDays(UpcomingDays), DashboardTake);
        // The start time is formatted with the invariant culture, so the month abbreviation and
        // 24-hour clock do not change with the server locale.
        var interviewRows = upcoming.Select(i => new RecruitmentUpcomingInterviewDto(
                i.RecruitmentApplication!.FullName, i.RecruitmentApplication.JobOpening?.Title ?? "",
                i.ScheduledStartUtc.ToString("MMM d, HH:mm", CultureInfo.InvariantCulture),
                AvatarColor(i.RecruitmentApplication), RecruitmentLabels.Initials(i.RecruitmentApplication.FullName)))
            .ToList();

        // Totals: open jobs, all applications, every interview in the same window without the row
        // cap, and hires since NewHireDays ago.
        return Result<RecruitmentDashboardDto>.Success(new RecruitmentDashboardDto(
            openJobs,
            await _applicationRepository.GetTotalCountAsync(),
            await _interviewRepository.CountInRangeAsync(now, now.AddDays(UpcomingDays)),
            await _applicationRepository.GetHiredCountAsync(now.AddDays(-NewHireDays)),
            stages, jobRows, interviewRows));
    }

    // ─── Job openings ──────────────────────────────────────────────────────────

    public async Task<Result<PagedResult<JobOpeningListDto>>> GetJobOpeningsPagedAsync(int page, int pageSize)
    {
        // The repository does the paging; applicant counts are fetched only for the jobs on this
        // page.
        var paged = await _jobRepository.GetPagedAsync(page, pageSize);
        var counts = await _jobRepository.GetApplicantCountsAsync(paged.Items.Select(j => j.Id).ToList());
        var rows = paged.Items.Select(j => new JobOpeningListDto(j.Id, j.Title, DepartmentDisplay(j) ?? "",
                j.Position?.Title ?? "", j.Location ?? "", j.Vacancies, counts.GetValueOrDefault(j.Id),
                j.Status.ToString(), DaysOpen(j), j.PostedDate))
            .ToList();
        return Result<PagedResult<JobOpeningListDto>>.Success(
            new PagedResult<JobOpeningListDto>(rows, paged.TotalCount, paged.Page, paged.PageSize));
    }

    public async Task<Result<JobOpeningDto>> GetJobOpeningByIdAsync(Guid id)
    {
        // Loads the department and position with the job so the mapper can show their names.
        var job = await _jobRepository.GetByIdWithDepartmentAsync(id);
        return job is null
            ? Result<JobOpeningDto>.Failure("Job opening not found.")
            : Result<JobOpeningDto>.Success(await MapJobAsync(job));
    }

    public async Task<Result<JobOpeningDto>> CreateJobOpeningAsync(CreateJobOpeningDto dto)
    {
        // Validation runs before the entity is built, so a rejected request writes nothing.
        var error = await ValidateJobAsync(dto.Title, dto.Vacancies, dto.DepartmentId, dto.PositionId);
        if (error is not null)
            return Result<JobOpeningDto>.Failure(error);

        // New openings always start Open and are posted at the current UTC time, which DaysOpen
        // counts from.
        var job = new JobOpening
        {
            Title = dto.Title.Trim(),
            Description = dto.Description?.Trim(),
            Location = dto.Location?.Trim(),
            EmploymentType = dto.EmploymentType,
            Vacancies = dto.Vacancies,
            Status = JobOpeningStatus.Open,
            DepartmentId = dto.DepartmentId,
            DepartmentName = dto.DepartmentName?.Trim(),
            PositionId = dto.PositionId,
            PostedDate = DateTime.UtcNow,
        };
        await _jobRepository.AddAsync(job);
        _logger.LogInformation("Job opening {JobId} '{Title}' posted", job.Id, job.Title);
        // Re-read so the result carries the joined department and position and the applicant
        // count, which is zero for a new opening.
        return await GetJobOpeningByIdAsync(job.Id);
    }

    public async Task<Result<JobOpeningDto>> UpdateJobOpeningAsync(Guid id, UpdateJobOpeningDto dto)
    {
        // Not-found is checked before validation, so a missing id reports that rather than a field
        // error.
        var job = await _jobRepository.GetByIdAsync(id);
        if (job is null)
            return Result<JobOpeningDto>.Failure("Job opening not found.");
        var error = await ValidateJobAsync(dto.Title, dto.Vacancies, dto.DepartmentId, dto.PositionId);
        if (error is not null)
            return Result<JobOpeningDto>.Failure(error);

        job.Title = dto.Title.Trim();
        job.Description = dto.Description?.Trim();
        job.Location = dto.Location?.Trim();
        job.Vacancies = dto.Vacancies;
        // Status comes from the request, which is how an opening is closed; CreateApplicationAsync
        // then turns away new applicants.
        job.Status = dto.Status;
        job.DepartmentId = dto.DepartmentId;
        job.DepartmentName = dto.DepartmentName?.Trim();
        job.PositionId = dto.PositionId;
        // PostedDate is left as it was, so the days-open figure keeps counting from the first
        // posting.
        await _jobRepository.UpdateAsync(job);
        return await GetJobOpeningByIdAsync(id);
    }

    public async Task<Result<bool>> DeleteJobOpeningAsync(Guid id)
    {
        if (!await _jobRepository.ExistsAsync(id))
            return Result<bool>.Failure("Job opening not found.");
        // Deletion is refused once any application references the opening, which keeps those
        // applications attached to their job.
        if ((await _jobRepository.GetApplicantCountsAsync([id])).GetValueOrDefault(id) > 0)
            return Result<bool>.Failure("A job opening with applications cannot be deleted; close it instead.");
        await _jobRepository.DeleteAsync(id);
        return Result<bool>.Success(true);
    }

    public async Task<Result<List<string>>> GetOpenJobTitleOptionsAsync() =>
        Result<List<string>>.Success(await _jobRepository.GetOpenJobTitlesAsync());

    // ─── Candidates and applications ───────────────────────────────────────────

    public async Task<Result<PagedResult<RecruitmentCandidateListDto>>> GetCandidatesPagedAsync(RecruitmentCandidateFilterDto filter)
    {
        // Filtering, sorting and paging happen in the repository; this method only maps the page's
        // rows.
        var paged = await _applicationRepository.GetPagedAsync(filter);
        var rows = paged.Items.Select(a => new RecruitmentCandidateListDto(a.Id, a.FullName, a.Email,
                a.JobOpening?.Title, a.Stage.ToString(), RecruitmentLabels.Stage(a.Stage), a.AppliedAt,
                (double)a.Rating, RecruitmentLabels.Initials(a.FullName), AvatarColor(a), a.ProfessionalTitle,
                a.CvUrl, a.CvDocumentId))
            .ToList();
        return Result<PagedResult<RecruitmentCandidateListDto>>.Success(
            new PagedResult<RecruitmentCandidateListDto>(rows, paged.TotalCount, paged.Page, paged.PageSize));
    }

    /// <summary>
    /// Without a caller-given start, today means since midnight UTC; a caller can pass its own day
    /// start converted to UTC so the count follows its own day.
    /// </summary>
    public async Task<Result<RecruitmentCandidateStatsDto>> GetCandidateStatsAsync(DateTime? todayUtcStart) =>
        Result<RecruitmentCandidateStatsDto>.Success(new RecruitmentCandidateStatsDto(
            await _applicationRepository.GetTotalCountAsync(),
            await _applicationRepository.GetCountAppliedSinceAsync(todayUtcStart ?? DateTime.UtcNow.Date),
            await _applicationRepository.GetCountInInterviewStageAsync(),
            await _applicationRepository.GetCountInOfferStageAsync()));

    public async Task<Result<RecruitmentCandidateDetailDto>> GetCandidateByIdAsync(Guid id)
    {
        // Loads the application with its job and interviews for the detail mapper.
        var application = await _applicationRepository.GetByIdWithFullDetailAsync(id);
        return application is null
            ? Result<RecruitmentCandidateDetailDto>.Failure("Candidate not found.")
            : Result<RecruitmentCandidateDetailDto>.Success(await MapDetailAsync(application));
    }

    public async Task<Result<RecruitmentCandidateDetailDto>> CreateApplicationAsync(CreateRecruitmentApplicationDto dto)
    {
        // Checks run cheapest first: request fields, then the job lookup, then the duplicate
        // lookup.
        if (dto.JobOpeningId == Guid.Empty)
            return Result<RecruitmentCandidateDetailDto>.Failure("Job opening is required.");
        if (string.IsNullOrWhiteSpace(dto.FullName))
            return Result<RecruitmentCandidateDetailDto>.Failure("Candidate name is required.");
        if (string.IsNullOrWhiteSpace(dto.Email) || !Regex.IsMatch(dto.Email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            return Result<RecruitmentCandidateDetailDto>.Failure("A valid candidate email is required.");
        // Both bounds are inclusive, so 0 and 5 are accepted.
        if (dto.Rating < 0 || dto.Rating > 5)
            return Result<RecruitmentCandidateDetailDto>.Failure("Rating must be between 0 and 5.");
        if (dto.ExpectedSalaryMin > dto.ExpectedSalaryMax)
            return Result<RecruitmentCandidateDetailDto>.Failure("Expected minimum salary cannot exceed the maximum.");

        var job = await _jobRepository.GetByIdAsync(dto.JobOpeningId);
        if (job is null)
            return Result<RecruitmentCandidateDetailDto>.Failure("Job opening not found.");
        // Any status other than Open turns applicants away, not only Closed.
        if (job.Status != JobOpeningStatus.Open)
            return Result<RecruitmentCandidateDetailDto>.Failure("This job opening is closed to new applications.");
        var email = dto.Email.Trim();
        // The duplicate check uses the trimmed email, the same value stored below, so an address
        // with stray spaces still matches an earlier application to the same job.
        if (await _applicationRepository.ExistsForJobAndEmailAsync(job.Id, email))
            return Result<RecruitmentCandidateDetailDto>.Failure($"{email} has already applied to this job opening.");

        // Optional text goes through Blank, so whitespace-only input is stored as null; blank
        // skills are dropped and the rest trimmed, and experience is serialized only when it has
        // entries, which MapDetailAsync turns back into an empty list when null.
        var application = new RecruitmentApplication
        {
            JobOpeningId = job.Id,
            FullName = dto.FullName.Trim(),
            Email = email,
            Phone = Blank(dto.Phone),
            LinkedInUrl = Blank(dto.LinkedInUrl),
            Location = Blank(dto.Location),
            ProfessionalTitle = Blank(dto.ProfessionalTitle),
            Summary = Blank(dto.Summary),
            Skills = dto.Skills?.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()).ToList() ?? new(),
            ExperienceJson = dto.Experience is { Count: > 0 } ? JsonSerializer.Serialize(dto.Experience) : null,
            Rating = dto.Rating,
            AvatarColor = Blank(dto.AvatarColor),
            ApplicationSource = Blank(dto.ApplicationSource),
            CurrentCompany = Blank(dto.CurrentCompany),
            ExpectedSalaryMin = dto.ExpectedSalaryMin,
            ExpectedSalaryMax = dto.ExpectedSalaryMax,
            CvUrl = Blank(dto.CvUrl),
            CvDocumentId = dto.CvDocumentId,
            RecruiterNotes = Blank(dto.RecruiterNotes),
            Stage = RecruitmentApplicationStage.Applied,
            AppliedAt = DateTime.UtcNow,
        };
        await _applicationRepository.AddAsync(application);
        _logger.LogInformation("Application {ApplicationId} received for job opening {JobId}", application.Id, job.Id);
        // Re-read with full detail so the response matches what GetCandidateByIdAsync returns.
        return await GetCandidateByIdAsync(application.Id);
    }

    /// <summary>
    /// Stages move forward only; Hired needs the Offer stage first and is final, and an offer or hire
    /// waits until no interview is still scheduled. Notes and interviewers are added to the
    /// recruiter notes; the candidate is mailed the new stage when the request asks for it.
    /// </summary>
    public async Task<Result<RecruitmentCandidateDetailDto>> TransitionApplicationStageAsync(Guid id, TransitionRecruitmentStageDto dto)
    {
        // ParseStage gives null for unrecognised text, which fails before any database lookup.
        if (RecruitmentLabels.ParseStage(dto.Stage) is not { } target)
            return Result<RecruitmentCandidateDetailDto>.Failure($"Unknown stage '{dto.Stage}'.");
        var application = await _applicationRepository.GetByIdWithJobAsync(id);
        if (application is null)
            return Result<RecruitmentCandidateDetailDto>.Failure("Candidate not found.");

        var current = application.Stage;
        if (current == RecruitmentApplicationStage.Hired)
            return Result<RecruitmentCandidateDetailDto>.Failure("A hired candidate cannot change stage.");
        if (target == current)
            return Result<RecruitmentCandidateDetailDto>.Failure($"The candidate is already in the {RecruitmentLabels.Stage(current)} stage.");
        // Stages compare by their enum order, so a lower value means moving back; forward moves
        // that skip stages pass unless the target is Hired.
        if (target < current)
            return Result<RecruitmentCandidateDetailDto>.Failure(
                $"A candidate cannot move back from {RecruitmentLabels.Stage(current)} to {RecruitmentLabels.Stage(target)}.");
        // Together with the backward check, Hired is reachable only from Offer.
        if (target == RecruitmentApplicationStage.Hired && current != RecruitmentApplicationStage.Offer)
            return Result<RecruitmentCandidateDetailDto>.Failure("A candidate must reach the Offer stage before being hired.");
        // Covers Offer and every later stage, including Hired; an interview stops blocking once
        // CompleteInterviewAsync or CancelInterviewAsync moves it out of Scheduled.
        if (target >= RecruitmentApplicationStage.Offer && await _interviewRepository.HasScheduledInterviewForApplicationAsync(id))
            return Result<RecruitmentCandidateDetailDto>.Failure("Complete or cancel the candidate's scheduled interview first.");

        // Interviewers are resolved before anything changes, so one unknown id fails the whole
        // move; their names only go into the note.
        var interviewers = await FindInterviewersAsync(dto.InterviewerEmployeeIds);
        if (interviewers is null)
            return Result<RecruitmentCandidateDetailDto>.Failure("Interviewer not found.");

        application.Stage = target;
        if (target == RecruitmentApplicationStage.Hired)
        {
            // HiredAt feeds the hired list's hire date and the dashboard's new-hire count;
            // onboarding starts at Pending so MarkSentToHrAsync can pick it up.
            application.HiredAt = DateTime.UtcNow;
            application.OnboardingStatus = RecruitmentOnboardingStatus.Pending;
        }
        var note = Blank(dto.Notes);
        if (interviewers.Count > 0)
            note = $"{note} (Interviewers: {string.Join(", ", interviewers.Select(e => e.FullName))})".Trim();
        // A line is added only when there is text, in the form [yyyy-MM-dd] Offer: note, below any
        // earlier notes.
        if (!string.IsNullOrEmpty(note))
            application.RecruiterNotes = AppendLine(application.RecruiterNotes,
                $"[{DateTime.UtcNow:yyyy-MM-dd}] {RecruitmentLabels.Stage(target)}: {note}");

        // Saved before the email goes out; the email carries only the request's notes, not the
        // interviewer names added to the recruiter notes.
        await _applicationRepository.UpdateAsync(application);
        _logger.LogInformation("Application {ApplicationId} moved from {From} to {To}", id, current, target);
        // A failed send is logged by the mail service and does not undo the move.
        if (dto.SendEmailNotification)
            await _emailService.SendRecruitmentStageUpdateAsync(application.Email, application.FullName,
                application.JobOpening?.Title ?? "", RecruitmentLabels.Stage(target), Blank(dto.Notes));
        return await GetCandidateByIdAsync(id);
    }

    public async Task<Result<RecruitmentCandidateDetailDto>> UpdateRecruiterNotesAsync(Guid id, UpdateRecruiterNotesDto dto)
    {
        var application = await _applicationRepository.GetByIdAsync(id);
        if (application is null)
            return Result<RecruitmentCandidateDetailDto>.Failure("Candidate not found.");
        // Replaces the whole field, including the dated stage lines appended by transitions; blank
        // input clears it.
        application.RecruiterNotes = Blank(dto.RecruiterNotes);
        await _applicationRepository.UpdateAsync(application);
        return await GetCandidateByIdAsync(id);
    }

    public async Task<Result<RecruitmentCandidateDetailDto>> MarkSentToHrAsync(Guid id)
    {
        var application = await _applicationRepository.GetByIdAsync(id);
        if (application is null)
            return Result<RecruitmentCandidateDetailDto>.Failure("Candidate not found.");
        if (application.Stage != RecruitmentApplicationStage.Hired)
            return Result<RecruitmentCandidateDetailDto>.Failure("Only a hired candidate can be sent to HR.");
        // Only null or Pending may move on; InProgress and Completed both count as already sent,
        // so a converted hire cannot be sent again.
        if (application.OnboardingStatus is not (null or RecruitmentOnboardingStatus.Pending))
            return Result<RecruitmentCandidateDetailDto>.Failure("This candidate has already been sent to HR.");

        application.OnboardingStatus = RecruitmentOnboardingStatus.InProgress;
        application.SentToHrAt = DateTime.UtcNow;
        await _applicationRepository.UpdateAsync(application);
        return await GetCandidateByIdAsync(id);
    }

    /// <summary>
    /// Creates the employee through the employee service, so its rules, code and plan limit apply;
    /// the job opening gives the department, position, employment type and work location.
    /// </summary>
    public async Task<Result<EmployeeDto>> ConvertToEmployeeAsync(Guid applicationId)
    {
        // The job is loaded with the application because it supplies the employee's department,
        // position, employment type and location.
        var application = await _applicationRepository.GetByIdWithJobAsync(applicationId);
        if (application is null)
            return Result<EmployeeDto>.Failure("Candidate not found.");
        if (application.Stage != RecruitmentApplicationStage.Hired)
            return Result<EmployeeDto>.Failure("Only a hired candidate can be converted to an employee.");
        // ConvertedEmployeeId is set only after a successful create, so this stops a second
        // employee being made for the same hire.
        if (application.ConvertedEmployeeId.HasValue)
            return Result<EmployeeDto>.Failure("This candidate has already been converted to an employee.");
        // Splits at the first space only: Mary Ann Lee gives first name Mary and last name Ann
        // Lee, while a one-word name fails below.
        var names = application.FullName.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (names.Length < 2)
            return Result<EmployeeDto>.Failure("The candidate needs a first and a last name to become an employee.");

        var job = application.JobOpening!;
        // Only the name, email, phone, hire date, status and the job's fields are filled and
        // everything else is null; HireDate is the conversion day in UTC, not the application's
        // HiredAt.
        var created = await _employeeService.CreateAsync(new CreateEmployeeDto(
            FirstName: names[0], LastName: names[1], Email: application.Email, MiddleName: null, EmployeeCode: null,
            DateOfBirth: null, Gender: null, NationalId: null, PassportNumber: null, MaritalStatus: null,
            Nationality: null, TaxId: null, IdentityType: null, PhoneNumber: application.Phone, MobileNumber: null,
            PersonalEmail: null, Address: null, City: null, State: null, Country: null, PostalCode: null,
            HireDate: DateOnly.FromDateTime(DateTime.UtcNow), ProbationEndDate: null,
            EmploymentStatus: EmploymentStatus.Active, EmploymentType: job.EmploymentType, WorkLocation: job.Location,
            ContractStartDate: null, ContractEndDate: null, AnnualLeaveDays: null, JoinAnnouncement: null,
            Headquarters: null, WorkingHours: null, DepartmentId: job.DepartmentId, PositionId: job.PositionId,
            JobLevel: null, ManagerId: null, WorkShiftId: null, Salary: null, SalaryCurrency: null, PayFrequency: null,
            BankName: null, BankAccountNumber: null, BankRoutingNumber: null, EmergencyContactName: null,
            EmergencyContactRelation: null, EmergencyContactPhone: null, ProfilePictureUrl: null, Notes: null));
        // A failed create is returned as is and the application is left unchanged, so the
        // conversion can be tried again.
        if (!created.IsSuccess)
            return created;

        application.ConvertedEmployeeId = created.Data!.Id;
        // Completed is set whether or not the hire was first sent to HR.
        application.OnboardingStatus = RecruitmentOnboardingStatus.Completed;
        await _applicationRepository.UpdateAsync(application);
        _logger.LogInformation("Application {ApplicationId} converted to employee {EmployeeId}", applicationId, created.Data.Id);
        return created;
    }

    // ─── Interviews ────────────────────────────────────────────────────────────

    public async Task<Result<Guid>> ScheduleInterviewAsync(CreateRecruitmentInterviewDto dto)
    {
        // Compared with the current UTC time, so a start equal to now is rejected as well.
        if (dto.ScheduledStartUtc <= DateTime.UtcNow)
            return Result<Guid>.Failure("Interview start time must be in the future");
        if (dto.ScheduledEndUtc <= dto.ScheduledStartUtc)
            return Result<Guid>.Failure("Interview end time must be after the start time");
        var application = await _applicationRepository.GetByIdAsync(dto.RecruitmentApplicationId);
        if (application is null)
            return Result<Guid>.Failure("Candidate not found.");
        // Any stage other than Hired may be scheduled.
        if (application.Stage == RecruitmentApplicationStage.Hired)
            return Result<Guid>.Failure("A hired candidate cannot be scheduled for an interview.");
        var interviewers = await FindInterviewersAsync(dto.InterviewerEmployeeIds);
        if (interviewers is null)
            return Result<Guid>.Failure("Interviewer not found.");

        // A blank title falls back to the stage label for Technical and HrInterview candidates,
        // and to Interview for every other stage; the stored interviewer ids are the
        // de-duplicated, resolved ones.
        var interview = new RecruitmentInterview
        {
            RecruitmentApplicationId = application.Id,
            Title = Blank(dto.Title) ?? (application.Stage is RecruitmentApplicationStage.Technical or RecruitmentApplicationStage.HrInterview
                ? RecruitmentLabels.Stage(application.Stage) : "Interview"),
            ScheduledStartUtc = dto.ScheduledStartUtc,
            ScheduledEndUtc = dto.ScheduledEndUtc,
            InterviewType = dto.InterviewType,
            MeetingLinkOrLocation = Blank(dto.MeetingLinkOrLocation),
            Notes = Blank(dto.Notes),
            InterviewerEmployeeIds = interviewers.Select(e => e.Id).ToList(),
            Status = RecruitmentInterviewStatus.Scheduled,
        };
        await _interviewRepository.AddAsync(interview);
        _logger.LogInformation("Interview {InterviewId} scheduled for application {ApplicationId}", interview.Id, application.Id);
        return Result<Guid>.Success(interview.Id);
    }

    public async Task<Result<bool>> CompleteInterviewAsync(Guid interviewId, CompleteRecruitmentInterviewDto dto)
    {
        var interview = await _interviewRepository.GetByIdAsync(interviewId);
        if (interview is null)
            return Result<bool>.Failure("Interview not found.");
        // Only Scheduled can move on, so completed and cancelled interviews stay as they are.
        if (interview.Status != RecruitmentInterviewStatus.Scheduled)
            return Result<bool>.Failure("Only a scheduled interview can be completed.");
        // Rating range is 1 to 5 inclusive, unlike the candidate rating, which allows 0.
        if (dto.InterviewerRating is < 1 or > 5)
            return Result<bool>.Failure("Interviewer rating must be between 1 and 5.");

        // Leaving Scheduled also lifts this interview's block on moving the candidate to Offer or
        // Hired.
        interview.Status = RecruitmentInterviewStatus.Completed;
        interview.InterviewerFeedback = Blank(dto.InterviewerFeedback);
        interview.InterviewerRating = dto.InterviewerRating;
        await _interviewRepository.UpdateAsync(interview);
        return Result<bool>.Success(true);
    }

    public async Task<Result<bool>> CancelInterviewAsync(Guid interviewId)
    {
        var interview = await _interviewRepository.GetByIdAsync(interviewId);
        if (interview is null)
            return Result<bool>.Failure("Interview not found.");
        if (interview.Status != RecruitmentInterviewStatus.Scheduled)
            return Result<bool>.Failure("Only a scheduled interview can be cancelled.");
        interview.Status = RecruitmentInterviewStatus.Cancelled;
        await _interviewRepository.UpdateAsync(interview);
        return Result<bool>.Success(true);
    }

    public async Task<Result<PagedResult<RecruitmentInterviewRowDto>>> GetInterviewsPagedAsync(RecruitmentInterviewFilterDto filter)
    {
        var paged = await _interviewRepository.GetPagedAsync(filter);
        // One employee lookup for every interviewer on the page, so the rows do not each query
        // employees.
        var interviewers = await InterviewerSummariesAsync(paged.Items);
        var rows = paged.Items.Select(i => new RecruitmentInterviewRowDto(i.Id, i.RecruitmentApplicationId,
                i.RecruitmentApplication!.FullName, i.RecruitmentApplication.JobOpening?.Title ?? "", TimeRange(i),
                RecruitmentLabels.InterviewType(i.InterviewType), i.Status.ToString(), interviewers(i)))
            .ToList();
        return Result<PagedResult<RecruitmentInterviewRowDto>>.Success(
            new PagedResult<RecruitmentInterviewRowDto>(rows, paged.TotalCount, paged.Page, paged.PageSize));
    }

    // ─── Pipeline and hires ────────────────────────────────────────────────────

    public async Task<Result<List<RecruitmentPipelineColumnDto>>> GetPipelineAsync(string? search, string? stage)
    {
        // Search and stage filtering happen in the repository; grouping into columns is done in
        // memory.
        var applications = await _applicationRepository.GetForPipelineAsync(search, stage);
        // One column per stage in enum order, even when empty, so the board keeps its layout; with
        // a stage filter, the other columns come back with zero cards.
        var columns = Enum.GetValues<RecruitmentApplicationStage>().Select(s =>
        {
            var cards = applications.Where(a => a.Stage == s).Select(a => new RecruitmentPipelineCardDto(a.Id,
                    a.FullName, a.Email, a.JobOpening?.Title ?? "", RecruitmentLabels.Stage(s), a.AppliedAt,
                    (double)a.Rating, RecruitmentLabels.Initials(a.FullName), AvatarColor(a), AppliedAgo(a.AppliedAt)))
                .ToList();
            return new RecruitmentPipelineColumnDto(s.ToString(), RecruitmentLabels.Stage(s), cards.Count, cards);
        }).ToList();
        return Result<List<RecruitmentPipelineColumnDto>>.Success(columns);
    }

    public async Task<Result<RecruitmentHiredMetricsDto>> GetHiredMetricsAsync()
    {
        // The month count uses the UTC year and month of now.
        var now = DateTime.UtcNow;
        var hired = await _applicationRepository.GetHiredCountAsync(null);
        var converted = await _applicationRepository.CountHiredWithOnboardingAsync([RecruitmentOnboardingStatus.Completed]);
        // Rate is converted hires over all hires: 2 of 3 gives 66.67 and rounds to 67, 1 of 8
        // gives 12.5 and rounds away from zero to 13; with no hires it is 0 instead of dividing by
        // zero.
        return Result<RecruitmentHiredMetricsDto>.Success(new RecruitmentHiredMetricsDto(
            await _applicationRepository.CountHiredInUtcMonthAsync(now.Year, now.Month),
            await _applicationRepository.CountHiredWithOnboardingAsync(
                [RecruitmentOnboardingStatus.Pending, RecruitmentOnboardingStatus.InProgress]),
            hired == 0 ? 0 : (int)Math.Round(converted * 100m / hired, MidpointRounding.AwayFromZero)));
    }

    public async Task<Result<PagedResult<RecruitmentHiredRowDto>>> GetHiredPagedAsync(RecruitmentHiredFilterDto filter)
    {
        var paged = await _applicationRepository.GetHiredPagedAsync(filter);
        // A hire with no onboarding status is shown as Pending; the label helper gets the raw
        // value, and HiredAt becomes the row's hire date.
        var rows = paged.Items.Select(a => new RecruitmentHiredRowDto(a.Id, a.FullName, a.Email,
                a.JobOpening?.Title ?? "", a.JobOpening is { } job ? DepartmentDisplay(job) ?? "" : "",
                RecruitmentLabels.Initials(a.FullName), AvatarColor(a),
                (a.OnboardingStatus ?? RecruitmentOnboardingStatus.Pending).ToString(),
                RecruitmentLabels.Onboarding(a.OnboardingStatus), a.HiredAt))
            .ToList();
        return Result<PagedResult<RecruitmentHiredRowDto>>.Success(
            new PagedResult<RecruitmentHiredRowDto>(rows, paged.TotalCount, paged.Page, paged.PageSize));
    }

    // ─── Helpers ───────────────────────────────────────────────────────────────

    private async Task<string?> ValidateJobAsync(string? title, int vacancies, Guid? departmentId, Guid? positionId)
    {
        // Returns the first failing rule's message, or null when the job is valid; both callers
        // treat any non-null value as a failure.
        if (string.IsNullOrWhiteSpace(title))
            return "Job title is required.";
        if (vacancies < 1)
            return "A job opening needs at least one vacancy.";
        if (departmentId.HasValue && !await _departmentRepository.ExistsAsync(departmentId.Value))
            return "Department not found.";
        if (positionId.HasValue)
        {
            var position = await _positionRepository.GetByIdAsync(positionId.Value);
            if (position is null)
                return "Position not found.";
            // A position with no department, or a job with no department, skips this check; only
            // two different set departments conflict.
            if (departmentId.HasValue && position.DepartmentId.HasValue && position.DepartmentId != departmentId)
                return "The position does not belong to the selected department.";
        }
        return null;
    }

    private async Task<JobOpeningDto> MapJobAsync(JobOpening j)
    {
        // Runs its own count query for this one job.
        var applicants = (await _jobRepository.GetApplicantCountsAsync([j.Id])).GetValueOrDefault(j.Id);
        // The department name prefers the linked department and falls back to the stored text as
        // is, while DepartmentDisplay turns blank text into null.
        return new JobOpeningDto(j.Id, j.Title, j.Description, j.Location, j.EmploymentType,
            EmploymentTypeLabel(j.EmploymentType), j.Vacancies, j.Status, j.Status.ToString(), j.DepartmentId,
            j.Department?.Name ?? j.DepartmentName, DepartmentDisplay(j), j.PositionId, j.Position?.Title, applicants,
            DaysOpen(j), j.PostedDate, j.CreatedAt);
    }

    private async Task<RecruitmentCandidateDetailDto> MapDetailAsync(RecruitmentApplication a)
    {
        // Interviews are sorted by start time so the history reads oldest first.
        var interviews = a.Interviews.OrderBy(i => i.ScheduledStartUtc).ToList();
        var interviewers = await InterviewerSummariesAsync(interviews);
        var history = interviews.Select(i => new RecruitmentInterviewHistoryItemDto(i.Id, i.Title,
                RecruitmentLabels.InterviewType(i.InterviewType), i.Status.ToString(), i.ScheduledStartUtc,
                i.ScheduledEndUtc, interviewers(i), i.InterviewerRating, i.InterviewerFeedback))
            .ToList();
        // A null column and a stored JSON null both give an empty list.
        var experience = a.ExperienceJson is null
            ? new List<ExperienceEntryDto>()
            : JsonSerializer.Deserialize<List<ExperienceEntryDto>>(a.ExperienceJson) ?? new();
        return new RecruitmentCandidateDetailDto(a.Id, a.FullName, a.Email, a.JobOpening?.Title ?? "",
            a.Stage.ToString(), RecruitmentLabels.Stage(a.Stage), a.AppliedAt, (double)a.Rating,
            RecruitmentLabels.Initials(a.FullName), AvatarColor(a), a.Summary ?? "", a.Skills.ToList(), experience,
            a.Phone, a.Location, a.LinkedInUrl, a.ProfessionalTitle, a.ApplicationSource, a.CurrentCompany,
            a.ExpectedSalaryMin, a.ExpectedSalaryMax, a.CvUrl, a.CvDocumentId, a.RecruiterNotes, history);
    }

    /// <summary>The employees behind the ids, or null when any of them does not exist.</summary>
    private async Task<List<Employee>?> FindInterviewersAsync(List<Guid>? ids)
    {
        // Duplicates are removed first; otherwise the count check below would fail even when every
        // employee exists.
        var wanted = ids?.Distinct().ToList() ?? new List<Guid>();
        if (wanted.Count == 0)
            return new List<Employee>();
        var found = await _employeeRepository.GetByIdsAsync(wanted, requireInterviewEligibleStatus: false);
        // Any id without a match makes the found list shorter, and the whole lookup fails.
        return found.Count == wanted.Count ? found : null;
    }

    private async Task<Func<RecruitmentInterview, List<RecruitmentInterviewerSummaryDto>>> InterviewerSummariesAsync(
        IReadOnlyCollection<RecruitmentInterview> interviews)
    {
        var ids = interviews.SelectMany(i => i.InterviewerEmployeeIds).Distinct().ToList();
        // No interviewer ids means no query.
        var employees = ids.Count == 0
            ? new Dictionary<Guid, Employee>()
            : (await _employeeRepository.GetByIdsAsync(ids, requireInterviewEligibleStatus: false)).ToDictionary(e => e.Id);
        // Returns a lookup the caller applies per interview without further queries; ids whose
        // employee no longer exists are skipped rather than failing the row.
        return interview => interview.InterviewerEmployeeIds
            .Where(employees.ContainsKey)
            .Select(id => new RecruitmentInterviewerSummaryDto(id, employees[id].FullName, employees[id].Email))
            .ToList();
    }

    /// <summary>
    /// The linked department wins; otherwise the stored name, with blank treated as missing.
    /// </summary>
    private static string? DepartmentDisplay(JobOpening j) => j.Department?.Name ?? Blank(j.DepartmentName);

    /// <summary>
    /// TimeSpan.Days drops the partial day, so posted 47 hours ago gives 1; a PostedDate in the
    /// future gives a negative span, clamped to 0.
    /// </summary>
    private static int DaysOpen(JobOpening j) => Math.Max(0, (DateTime.UtcNow - j.PostedDate).Days);

    /// <summary>
    /// Only exactly 1 is singular; 0 reads 0 days.
    /// </summary>
    private static string DaysLabel(int days) => days == 1 ? "1 day" : $"{days} days";

    /// <summary>
    /// Compares calendar dates, not elapsed time: applied at 23:50 and viewed at 00:10 the next day
    /// gives Applied yesterday, and a future date falls into the first arm.
    /// </summary>
    private static string AppliedAgo(DateTime appliedAt) => (DateTime.UtcNow.Date - appliedAt.Date).Days switch
    {
        <= 0 => "Applied today",
        1 => "Applied yesterday",
        var days => $"Applied {days} days ago"
    };

    /// <summary>
    /// The end shows only its time of day; with no end, just the start is shown, and both forms end
    /// with UTC.
    /// </summary>
    private static string TimeRange(RecruitmentInterview i) =>
        i.ScheduledStartUtc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
        + (i.ScheduledEndUtc is { } end ? " - " + end.ToString("HH:mm", CultureInfo.InvariantCulture) : "") + " UTC";

    /// <summary>
    /// A stored color wins; otherwise the name's character codes are summed and taken modulo the
    /// palette size, so Ann gives 65 + 110 + 110 = 285, and 285 % 8 = 5 picks #EF4444.
    /// </summary>
    private static string AvatarColor(RecruitmentApplication a) =>
        a.AvatarColor ?? AvatarColors[a.FullName.Sum(c => c) % AvatarColors.Length];

    /// <summary>
    /// Any stage not listed, Hired included, takes the last color.
    /// </summary>
    private static string StageColor(RecruitmentApplicationStage stage) => stage switch
    {
        RecruitmentApplicationStage.Applied => "#64748B",
        RecruitmentApplicationStage.Screening => "#F59E0B",
        RecruitmentApplicationStage.Technical => "#3B82F6",
        RecruitmentApplicationStage.HrInterview => "#8B5CF6",
        RecruitmentApplicationStage.Offer => "#22C55E",
        _ => "#10B981"
    };

    /// <summary>
    /// Other employment types show their enum name.
    /// </summary>
    private static string EmploymentTypeLabel(EmploymentType type) => type switch
    {
        EmploymentType.FullTime => "Full-time",
        EmploymentType.PartTime => "Part-time",
        EmploymentType.Freelancer => "Freelance",
        _ => type.ToString()
    };

    /// <summary>
    /// Whitespace-only text becomes null; anything else is trimmed.
    /// </summary>
    private static string? Blank(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// Trailing whitespace on the existing text is removed before the newline, so repeated appends
    /// do not pile up blank lines.
    /// </summary>
    private static string AppendLine(string? text, string line) =>
        string.IsNullOrWhiteSpace(text) ? line : text.TrimEnd() + "\n" + line;
}
