/*
 * Computes and manages monthly payroll runs. A run is created per year and month. Processing turns
 * each eligible employee's latest sent timesheet, contract, compensation history, adjustments and
 * active payroll components into per-employee entries, and rolls their totals up onto the run.
 * Processing refuses Finalized, Paid or Cancelled runs and runs that already have a paid entry;
 * adjustments tied to a run are frozen the same way. Read methods build dashboards, paged lists,
 * report figures and pay statements from stored entries. Public methods return a Result for
 * expected failures, log and rethrow unexpected exceptions, and send notifications whose own
 * errors are only logged.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using FluentValidation;
using Microsoft.Extensions.Logging;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Services
{
    /// <summary>
    /// Keeps no state between calls beyond the injected collaborators. The calculation helpers near
    /// the end are static and work only on the values passed to them.
    /// </summary>
    public class PayrollService : IPayrollService
    {
        private readonly IPayrollRunRepository _payrollRunRepository;
        private readonly IPayrollEntryRepository _payrollEntryRepository;
        private readonly IPayrollAdjustmentRepository _payrollAdjustmentRepository;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly ITimesheetRepository _timesheetRepository;
        private readonly IPayrollComponentRepository _payrollComponentRepository;
        private readonly ICompanyProfileRepository _companyProfileRepository;
        private readonly IContractRepository _contractRepository;
        private readonly ICompensationChangeRepository _compensationChangeRepository;
        /// <summary>
        /// Used only by ProcessRunAsync, which passes it ProcessRunCoreAsync to run through
        /// ExecuteInTransactionAsync.
        /// </summary>
        private readonly ITenantTransactionCoordinator _tenantTransactionCoordinator;
        private readonly INotificationService _notificationService;
        private readonly ILogger<PayrollService> _logger;
        /// <summary>
        /// SaveChangesAsync is called just before most success results are returned, including on
        /// read-only paths, after all repository calls of the method.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        public PayrollService(
            IPayrollRunRepository payrollRunRepository,
            IPayrollEntryRepository payrollEntryRepository,
            IPayrollAdjustmentRepository payrollAdjustmentRepository,
            IEmployeeRepository employeeRepository,
            ITimesheetRepository timesheetRepository,
            IPayrollComponentRepository payrollComponentRepository,
            ICompanyProfileRepository companyProfileRepository,
            IContractRepository contractRepository,
            ICompensationChangeRepository compensationChangeRepository,
            ITenantTransactionCoordinator tenantTransactionCoordinator,
            INotificationService notificationService,
            ILogger<PayrollService> logger,
            IUnitOfWork unitOfWork)
        {
            _payrollRunRepository = payrollRunRepository;
            _payrollEntryRepository = payrollEntryRepository;
            _payrollAdjustmentRepository = payrollAdjustmentRepository;
            _employeeRepository = employeeRepository;
            _timesheetRepository = timesheetRepository;
            _payrollComponentRepository = payrollComponentRepository;
            _companyProfileRepository = companyProfileRepository;
            _contractRepository = contractRepository;
            _compensationChangeRepository = compensationChangeRepository;
            _tenantTransactionCoordinator = tenantTransactionCoordinator;
            _notificationService = notificationService;
            _logger = logger;
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Picks a run through ResolveRunAsync and sums that run's entries into dashboard totals.
        /// When no run is found, a zero Draft dashboard with a null run id is returned as a
        /// success, not as a failure.
        /// </summary>
        public async Task<Result<PayrollDashboardDto>> GetDashboardAsync(Guid? payrollRunId, int? year, int? month)
        {
            try
            {
                var run = await ResolveRunAsync(payrollRunId, year, month);
                if (run is null)
                {
                    return Result<PayrollDashboardDto>.Success(new PayrollDashboardDto(
                        null, PayrollRunStatus.Draft, 0, 0, 0, 0, Array.Empty<PayrollDashboardRowDto>()));
                }

                var entries = await _payrollEntryRepository.GetByRunAsync(run.Id);
                // A run with no entries, such as a Draft that has not been processed yet, keeps
                // its real id and status but shows zero totals and no rows.
                if (entries.Count == 0)
                {
                    return Result<PayrollDashboardDto>.Success(new PayrollDashboardDto(
                        run.Id,
                        run.Status,
                        0,
                        0,
                        0,
                        0,
                        Array.Empty<PayrollDashboardRowDto>()));
                }

                // Sorted by last name, then first name. Both the sort and MapDashboardRow read
                // entry.Employee, so GetByRunAsync has to return entries with the employee loaded.
                var employees = entries
                    .OrderBy(e => e.Employee.LastName)
                    .ThenBy(e => e.Employee.FirstName)
                    .Select(MapDashboardRow)
                    .ToList();

                // These totals are summed here from every entry, Pending ones included. They are
                // not read from the run's stored totals, which AggregateRunTotals computes without
                // Pending entries.
                var dto = new PayrollDashboardDto(
                    run.Id,
                    run.Status,
                    entries.Sum(x => x.GrossPay),
                    entries.Count,
                    entries.Sum(x => x.TotalDeductions),
                    entries.Sum(x => x.AdditionsAmount),
                    employees);

                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollDashboardDto>.Success(dto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading payroll dashboard");
                throw;
            }
        }

        /// <summary>
        /// Maps one page of runs. Money totals come from the run's stored aggregates, while the
        /// line count takes one extra CountByRunAsync call for each run on the page.
        /// </summary>
        public async Task<Result<PagedResult<PayrollRunListDto>>> GetRunsAsync(int page, int pageSize)
        {
            try
            {
                var pageResult = await _payrollRunRepository.GetPagedAsync(page, pageSize);
                var items = new List<PayrollRunListDto>();

                foreach (var run in pageResult.Items)
                {
                    var count = await _payrollEntryRepository.CountByRunAsync(run.Id);
                    items.Add(new PayrollRunListDto(
                        run.Id,
                        run.PeriodYear,
                        run.PeriodMonth,
                        run.Status,
                        run.TotalGrossPay,
                        run.TotalNetPay,
                        count,
                        run.Currency));
                }

                var mapped = new PagedResult<PayrollRunListDto>(items, pageResult.TotalCount, pageResult.Page, pageResult.PageSize);
                await _unitOfWork.SaveChangesAsync();
                return Result<PagedResult<PayrollRunListDto>>.Success(mapped);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error listing payroll runs");
                throw;
            }
        }

        public async Task<Result<PayrollRunDto>> GetRunAsync(Guid id)
        {
            // An empty id is rejected before any repository call. A run that is not found is also
            // a Failure, not an exception.
            if (id == Guid.Empty)
            {
                return Result<PayrollRunDto>.Failure("Run ID cannot be empty");
            }

            try
            {
                var run = await _payrollRunRepository.GetByIdAsync(id);
                if (run is null)
                {
                    return Result<PayrollRunDto>.Failure("Payroll run not found");
                }

                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollRunDto>.Success(MapRun(run));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting payroll run {RunId}", id);
                throw;
            }
        }

        /// <summary>
        /// Creates an empty Draft run for a calendar month. Entries are only added later, by
        /// ProcessRunCoreAsync.
        /// </summary>
        public async Task<Result<PayrollRunDto>> CreateRunAsync(CreatePayrollRunDto dto)
        {
            // Month must be 1–12 and year positive before the dates below are built. A year above
            // 9999 still makes DateOnly throw, and the outer catch logs and rethrows that.
            if (dto.PeriodMonth is < 1 or > 12)
            {
                return Result<PayrollRunDto>.Failure("Period month must be between 1 and 12.");
            }

            if (dto.PeriodYear <= 0)
            {
                return Result<PayrollRunDto>.Failure("Period year must be greater than zero.");
            }

            try
            {
                // Two concurrent creates can both pass this check. The catch around the insert
                // below turns the resulting unique-period conflict into the same failure message.
                var existing = await _payrollRunRepository.GetByPeriodAsync(dto.PeriodYear, dto.PeriodMonth);
                if (existing is not null)
                {
                    return Result<PayrollRunDto>.Failure("A payroll run already exists for this period.");
                }

                var firstOfMonth = new DateOnly(dto.PeriodYear, dto.PeriodMonth, 1);
                // DaysInMonth gives the true month end. For February that is 28 or 29 depending on
                // the year.
                var lastOfMonth = new DateOnly(dto.PeriodYear, dto.PeriodMonth, DateTime.DaysInMonth(dto.PeriodYear, dto.PeriodMonth));
                var profile = await _companyProfileRepository.GetAsync();

                var run = new PayrollRun
                {
                    PeriodYear = dto.PeriodYear,
                    PeriodMonth = dto.PeriodMonth,
                    PeriodStartDate = firstOfMonth,
                    PeriodEndDate = lastOfMonth,
                    Status = PayrollRunStatus.Draft,
                    Notes = dto.Notes,
                    Currency = string.IsNullOrWhiteSpace(profile?.Currency) ? "EGP" : profile.Currency
                };

                try
                {
                    await _payrollRunRepository.AddAsync(run);
                    await _unitOfWork.SaveChangesAsync();
                }
                catch (Exception ex) when (IsUniquePeriodConflict(ex))
                {
                    _logger.LogWarning(ex, "Concurrent create for payroll period {Year}-{Month}", dto.PeriodYear, dto.PeriodMonth);
                    return Result<PayrollRunDto>.Failure("A payroll run already exists for this period.");
                }

                _logger.LogInformation("Created payroll run {RunId} for {Year}-{Month}", run.Id, run.PeriodYear, run.PeriodMonth);
                // Runs after the save. NotifyAsync catches its own errors, so a failed
                // notification never fails the creation.
                await NotifyAsync("Payroll Run Created",
                    $"Payroll run for {run.PeriodYear}-{run.PeriodMonth:D2} has been created.",
                    NotificationType.System, run.Id, nameof(PayrollRun));
                return Result<PayrollRunDto>.Success(MapRun(run));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating payroll run");
                throw;
            }
        }

        /// <summary>
        /// Finds or creates the run keyed by periodStart's year and month, checks that timesheets
        /// may still change it, then recalculates it through ProcessRunAsync.
        /// TimesheetPayrollPeriod validates the slice bounds first.
        /// </summary>
        public async Task<Result<PayrollRunDto>> EnsureRunAndProcessAfterTimesheetsSentAsync(DateOnly periodStart, DateOnly periodEnd)
        {
            var periodError = TimesheetPayrollPeriod.GetValidationError(periodStart, periodEnd);
            if (periodError is not null)
            {
                return Result<PayrollRunDto>.Failure(periodError);
            }

            try
            {
                var year = periodStart.Year;
                var month = periodStart.Month;

                var run = await _payrollRunRepository.GetTrackedByPeriodAsync(year, month);
                if (run is null)
                {
                    // A run created here gets no Currency. ProcessRunCoreAsync fills it from the
                    // company profile while it is still empty.
                    run = new PayrollRun
                    {
                        PeriodYear = year,
                        PeriodMonth = month,
                        PeriodStartDate = periodStart,
                        PeriodEndDate = periodEnd,
                        Status = PayrollRunStatus.Draft
                    };

                    await _payrollRunRepository.AddAsync(run);
                    _logger.LogInformation(
                        "Created payroll run {RunId} for timesheet slice {Start}–{End}",
                        run.Id,
                        periodStart,
                        periodEnd);
                }
                else
                {
                    // Locked runs are refused before processing, so the caller gets a message
                    // about timesheets instead of the generic recalculation failure.
                    if (run.Status is PayrollRunStatus.Finalized or PayrollRunStatus.Paid or PayrollRunStatus.Cancelled)
                    {
                        return Result<PayrollRunDto>.Failure(
                            "Payroll run for this period is locked (finalized, paid, or cancelled). Timesheets cannot update it.");
                    }

                    // One paid entry freezes the run even while its status is still Processed,
                    // because SendSalaryAsync pays entries one at a time.
                    if (await _payrollEntryRepository.HasAnyPaidEntryAsync(run.Id))
                    {
                        return Result<PayrollRunDto>.Failure(
                            "Cannot update payroll run after salary payments have started.");
                    }

                    // Only a Draft run may have its bounds moved to the slice. Any other unlocked
                    // run must already match the slice exactly, compared through the same date
                    // fallback that processing uses.
                    if (run.Status == PayrollRunStatus.Draft)
                    {
                        run.PeriodStartDate = periodStart;
                        run.PeriodEndDate = periodEnd;
                        await _payrollRunRepository.UpdateAsync(run);
                        _logger.LogInformation(
                            "Aligned payroll run {RunId} period bounds to timesheet slice {Start}–{End}",
                            run.Id,
                            periodStart,
                            periodEnd);
                    }
                    else if (!PeriodMatchesTimesheetSlice(run, periodStart, periodEnd))
                    {
                        return Result<PayrollRunDto>.Failure(
                            "Timesheet period does not match this payroll run. Period bounds can only be changed while the run is in Draft.");
                    }
                }

                // The checks above run outside the transaction. ProcessRunCoreAsync repeats the
                // status and paid-entry checks inside it.
                return await ProcessRunAsync(run.Id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error ensuring payroll run after timesheets sent");
                throw;
            }
        }

        /// <summary>
        /// Validates the id, then hands ProcessRunCoreAsync to the coordinator's
        /// ExecuteInTransactionAsync and returns its result. Exceptions are logged and rethrown.
        /// </summary>
        public async Task<Result<PayrollRunDto>> ProcessRunAsync(Guid runId)
        {
            if (runId == Guid.Empty)
            {
                return Result<PayrollRunDto>.Failure("Run ID cannot be empty");
            }

            try
            {
                return await _tenantTransactionCoordinator.ExecuteInTransactionAsync(
                    () => ProcessRunCoreAsync(runId));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing payroll run {RunId}", runId);
                throw;
            }
        }

        /// <summary>
        /// The order of steps matters. Guards run first, missing entries are added before the run's
        /// entries are loaded again, and run totals are aggregated only after every entry is
        /// recalculated. It can run again on a Processed run, overwriting each unpaid entry that
        /// has a sent timesheet.
        /// </summary>
        private async Task<Result<PayrollRunDto>> ProcessRunCoreAsync(Guid runId)
        {
            var sw = Stopwatch.StartNew();
            var run = await _payrollRunRepository.GetTrackedByIdAsync(runId);
            if (run is null)
            {
                return Result<PayrollRunDto>.Failure("Payroll run not found");
            }

            // Checked again here because ProcessRunAsync can also be called directly, without the
            // checks done by the timesheet path.
            if (run.Status is PayrollRunStatus.Finalized or PayrollRunStatus.Paid or PayrollRunStatus.Cancelled)
            {
                return Result<PayrollRunDto>.Failure(
                    "Cannot recalculate a payroll run that is finalized, paid, or cancelled.");
            }

            if (await _payrollEntryRepository.HasAnyPaidEntryAsync(runId))
            {
                return Result<PayrollRunDto>.Failure("Cannot reprocess payroll after salary payments have started.");
            }

            var timesheetByEmployee = await BuildTimesheetLookupAsync(run);

            // Pay is calculated only for employees found in the timesheet lookup, so with no sent
            // timesheet there is nothing to process.
            if (timesheetByEmployee.Count == 0)
            {
                return Result<PayrollRunDto>.Failure(
                    "No sent timesheets found for this payroll period. Send approved timesheets to payroll first.");
            }

            // A single unresolved day blocks the whole run. Example: one timesheet with
            // PendingDays 2 and another with PendingDays 1 and MissingCheckoutDays 1 give counts 2
            // and 1; one timesheet can be counted in both.
            var blockingTimesheets = timesheetByEmployee.Values
                .Where(t => t.PendingDays > 0 || t.MissingCheckoutDays > 0)
                .ToList();
            if (blockingTimesheets.Count > 0)
            {
                var pendingCount = blockingTimesheets.Count(t => t.PendingDays > 0);
                var missingCheckoutCount = blockingTimesheets.Count(t => t.MissingCheckoutDays > 0);
                return Result<PayrollRunDto>.Failure(
                    $"Cannot process payroll: {pendingCount} timesheet(s) still have PendingDays and {missingCheckoutCount} timesheet(s) have MissingCheckoutDays. Resolve attendance first.");
            }

            // The repository decides which adjustments apply to this run or its period.
            // ApplyRecalculation later keeps only each employee's own adjustments.
            var adjustments = await _payrollAdjustmentRepository.GetApplicableForRunPeriodAsync(
                run.Id,
                run.PeriodYear,
                run.PeriodMonth);

            // Stored bounds are used when both are set. A run without them uses its full calendar
            // month.
            var (periodStart, periodEnd) = ResolveRunPeriodDates(run);

            var sentEmployeeIds = timesheetByEmployee.Keys.ToHashSet();
            // An employee qualifies only with a sent timesheet and a status of active, on leave,
            // on probation, or resigned or terminated on or after periodStart. One terminated the
            // day before periodStart is left out. A resigned or terminated employee with no
            // termination date fails the comparison and is left out too.
            var payrollEmployees = await _employeeRepository.FindAsync(e =>
                sentEmployeeIds.Contains(e.Id)
                && (e.EmploymentStatus == EmploymentStatus.Active
                    || e.EmploymentStatus == EmploymentStatus.OnLeave
                    || e.EmploymentStatus == EmploymentStatus.OnProbation
                    || (e.EmploymentStatus == EmploymentStatus.Resigned && e.TerminationDate >= periodStart)
                    || (e.EmploymentStatus == EmploymentStatus.Terminated && e.TerminationDate >= periodStart)));
            // ToDictionary throws if the same employee id appears twice.
            var employeeById = payrollEmployees.ToDictionary(e => e.Id);
            // At most one current contract per employee is expected, since ToDictionary throws on
            // a second one. An employee with no contract gets a null contract later.
            var currentContracts = await _contractRepository.GetCurrentContractsForEmployeesAsync(
                employeeById.Keys,
                default);
            var contractByEmployeeId = currentContracts.ToDictionary(c => c.EmployeeId);
            var compensationByEmployee = new Dictionary<Guid, List<CompensationChange>>();
            // Compensation history is loaded with one repository call per employee.
            foreach (var employeeId in employeeById.Keys)
            {
                compensationByEmployee[employeeId] = await _compensationChangeRepository.GetByEmployeeAsync(employeeId);
            }

            // This first load is used only to find which eligible employees still lack an entry.
            var existingEntries = await _payrollEntryRepository.GetTrackedByRunAsync(runId);
            var entriesByEmployee = existingEntries.ToDictionary(x => x.EmployeeId);

            // Engine-created entries: employees with sent timesheets missing a line
            var newEntries = new List<PayrollEntry>();
            // A new entry starts Pending in a Draft run and Calculated otherwise. Each one is set
            // to Calculated once the loop below recalculates it.
            foreach (var emp in payrollEmployees)
            {
                if (!entriesByEmployee.ContainsKey(emp.Id))
                {
                    newEntries.Add(new PayrollEntry
                    {
                        PayrollRunId = run.Id,
                        EmployeeId = emp.Id,
                        Status = run.Status == PayrollRunStatus.Draft
                            ? PayrollEntryStatus.Pending
                            : PayrollEntryStatus.Calculated
                    });
                }
            }

            if (newEntries.Count > 0)
            {
                await _payrollEntryRepository.AddRangeAsync(newEntries);
            }

            var components = await _payrollComponentRepository.GetAllActiveAsync();
            var useComponents = components.Count > 0;

            var profile = await _companyProfileRepository.GetAsync();
            var defaultCurrency = string.IsNullOrWhiteSpace(profile?.Currency) ? "EGP" : profile.Currency!;

            // Loaded again after the new entries were added. This list, not existingEntries, is
            // the one that is recalculated, saved and totalled.
            var allEntries = await _payrollEntryRepository.GetTrackedByRunAsync(runId);
            var processedEntries = new List<PayrollEntry>();
            foreach (var entry in allEntries)
            {
                // Paid entries are never recalculated. Entries whose employee has no sent
                // timesheet in this pass keep their old figures and status, yet still count in the
                // run totals unless they are Pending.
                if (entry.Status == PayrollEntryStatus.Paid || !timesheetByEmployee.ContainsKey(entry.EmployeeId))
                {
                    continue;
                }

                // An entry can belong to an employee outside the eligible set, for example one now
                // terminated before the period. That employee is loaded directly and the entry is
                // still recalculated.
                if (!employeeById.TryGetValue(entry.EmployeeId, out var emp))
                {
                    // Defensive fallback in case a tracked cache miss slips through.
                    emp = await _employeeRepository.GetByIdAsync(entry.EmployeeId);
                    if (emp is null)
                    {
                        _logger.LogWarning(
                            "Skipping payroll entry {EntryId}: employee {EmployeeId} not found",
                            entry.Id,
                            entry.EmployeeId);
                        continue;
                    }

                    employeeById[entry.EmployeeId] = emp;
                }

                // The timesheet is always found here because of the ContainsKey check above. The
                // contract and compensation history may be missing and fall back to null and an
                // empty list.
                timesheetByEmployee.TryGetValue(entry.EmployeeId, out var timesheet);
                contractByEmployeeId.TryGetValue(entry.EmployeeId, out var currentContract);
                compensationByEmployee.TryGetValue(entry.EmployeeId, out var compensationChanges);
                ApplyRecalculation(
                    entry,
                    adjustments,
                    emp,
                    currentContract,
                    compensationChanges ?? [],
                    timesheet,
                    periodStart,
                    periodEnd,
                    components,
                    useComponents);
                // The entry currency is the contract's salary currency, else the employee's, else
                // the company default.
                entry.Currency = currentContract?.SalaryCurrency ?? emp.SalaryCurrency ?? defaultCurrency;
                entry.Status = PayrollEntryStatus.Calculated;
                processedEntries.Add(entry);
            }

            // Fails when every entry was skipped, before the run status is changed.
            if (processedEntries.Count == 0)
            {
                return Result<PayrollRunDto>.Failure(
                    "No payroll lines could be processed for employees with sent timesheets.");
            }

            if (string.IsNullOrEmpty(run.Currency))
            {
                run.Currency = defaultCurrency;
            }

            // The status becomes Processed even if it already was. ProcessedAt keeps the time of
            // the first processing on later passes.
            run.Status = PayrollRunStatus.Processed;
            run.ProcessedAt ??= DateTime.UtcNow;
            await _payrollEntryRepository.UpdateRangeAsync(allEntries);
            // Totals cover every non-Pending entry of the run, paid and untouched ones included,
            // not only those recalculated in this pass.
            AggregateRunTotals(run, allEntries.Where(e => e.Status != PayrollEntryStatus.Pending).ToList());
            await _payrollRunRepository.UpdateAsync(run);

            // The elapsed time covers the whole pass from loading the run to updating it, not just
            // the calculation.
            _logger.LogInformation("Processed payroll run {RunId} in {ElapsedMs}ms", runId, sw.ElapsedMilliseconds);
            await NotifyAsync("Payroll Run Processed",
                $"Payroll run for {run.PeriodYear}-{run.PeriodMonth:D2} has been processed.",
                NotificationType.System, run.Id, nameof(PayrollRun));
            // Saved last, after the notification, while still inside the coordinator's
            // ExecuteInTransactionAsync call.
            await _unitOfWork.SaveChangesAsync();
            return Result<PayrollRunDto>.Success(MapRun(run));
        }

        /// <summary>
        /// Moves a run through a fixed table of transitions and rewrites entry statuses to match.
        /// Any other pair, including a move to the same status, returns the invalid-transition
        /// failure.
        /// </summary>
        public async Task<Result<PayrollRunDto>> TransitionRunAsync(Guid runId, TransitionPayrollRunDto dto)
        {
            if (runId == Guid.Empty)
            {
                return Result<PayrollRunDto>.Failure("Run ID cannot be empty");
            }

            try
            {
                var run = await _payrollRunRepository.GetTrackedByIdAsync(runId);
                if (run is null)
                {
                    return Result<PayrollRunDto>.Failure("Payroll run not found");
                }

                var entries = await _payrollEntryRepository.GetTrackedByRunAsync(runId);
                // Draft has no case in the switch below, so a move to Draft always fails. This
                // exception only decides which error message a run with no entries gets.
                if (entries.Count == 0 && dto.TargetStatus != PayrollRunStatus.Draft)
                {
                    return Result<PayrollRunDto>.Failure("Run has no payroll lines. Process the run first.");
                }

                var transitioned = false;
                switch (dto.TargetStatus)
                {
                    case PayrollRunStatus.Processed:
                        // This path only changes statuses and ProcessedAt. Unlike ProcessRunAsync,
                        // it calculates no amounts.
                        if (run.Status == PayrollRunStatus.Draft)
                        {
                            run.Status = PayrollRunStatus.Processed;
                            run.ProcessedAt = DateTime.UtcNow;
                            foreach (var e in entries)
                            {
                                e.Status = PayrollEntryStatus.Calculated;
                            }

                            transitioned = true;
                        }
                        break;
                    case PayrollRunStatus.Finalized:
                        // Finalizing sets each unpaid entry to Calculated, leftover Pending ones
                        // included, and leaves Paid entries as they are.
                        if (run.Status == PayrollRunStatus.Processed)
                        {
                            run.Status = PayrollRunStatus.Finalized;
                            foreach (var e in entries)
                            {
                                if (e.Status != PayrollEntryStatus.Paid)
                                {
                                    e.Status = PayrollEntryStatus.Calculated;
                                }
                            }

                            transitioned = true;
                        }
                        break;
                    case PayrollRunStatus.Paid:
                        // Paying the whole run marks every entry Paid at once and sets PaidAt to
                        // now, replacing any earlier value.
                        if (run.Status is PayrollRunStatus.Processed or PayrollRunStatus.Finalized)
                        {
                            run.Status = PayrollRunStatus.Paid;
                            run.PaidAt = DateTime.UtcNow;
                            foreach (var e in entries)
                            {
                                e.Status = PayrollEntryStatus.Paid;
                            }

                            transitioned = true;
                        }
                        break;
                    case PayrollRunStatus.Cancelled:
                        // Cancelling is refused once any entry is paid. Entry statuses stay as
                        // they were, although the entries are still passed to UpdateRangeAsync
                        // below.
                        if (run.Status is PayrollRunStatus.Draft or PayrollRunStatus.Processed)
                        {
                            if (await _payrollEntryRepository.HasAnyPaidEntryAsync(runId))
                            {
                                return Result<PayrollRunDto>.Failure(
                                    "Cannot cancel a payroll run after salary payments have started.");
                            }

                            run.Status = PayrollRunStatus.Cancelled;
                            transitioned = true;
                        }
                        break;
                }

                if (!transitioned)
                {
                    return Result<PayrollRunDto>.Failure(
                        "Invalid status transition. Allowed: Draft → Processed → Finalized or Paid; Processed or Finalized → Paid; Draft or Processed → Cancelled.");
                }

                await _payrollEntryRepository.UpdateRangeAsync(entries);
                await _payrollRunRepository.UpdateAsync(run);
                _logger.LogInformation("Payroll run {RunId} transitioned to {Status}", runId, run.Status);
                // Only a move to Finalized is sent as a PaymentUpdate notification. Every other
                // transition is sent as System.
                var notificationType = run.Status == PayrollRunStatus.Finalized
                    ? NotificationType.PaymentUpdate
                    : NotificationType.System;
                await NotifyAsync(
                    $"Payroll Run {run.Status}",
                    $"Payroll run for {run.PeriodYear}-{run.PeriodMonth:D2} has been moved to {run.Status}.",
                    notificationType,
                    run.Id,
                    nameof(PayrollRun));
                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollRunDto>.Success(MapRun(run));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error transitioning payroll run {RunId}", runId);
                throw;
            }
        }

        /// <summary>
        /// Confirms the run exists, then leaves filtering and paging to the entry repository.
        /// MapLine masks each line's bank account.
        /// </summary>
        public async Task<Result<PagedResult<PayrollRunLineDto>>> GetRunLinesAsync(Guid runId, PayrollRunLinesFilterDto filter)
        {
            if (runId == Guid.Empty)
            {
                return Result<PagedResult<PayrollRunLineDto>>.Failure("Run ID cannot be empty");
            }

            try
            {
                var runExists = await _payrollRunRepository.ExistsAsync(runId);
                if (!runExists)
                {
                    return Result<PagedResult<PayrollRunLineDto>>.Failure("Payroll run not found");
                }

                var page = await _payrollEntryRepository.GetByRunPagedAsync(runId, filter);
                var items = page.Items.Select(MapLine).ToList();
                var mapped = new PagedResult<PayrollRunLineDto>(items, page.TotalCount, page.Page, page.PageSize);
                await _unitOfWork.SaveChangesAsync();
                return Result<PagedResult<PayrollRunLineDto>>.Success(mapped);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading payroll lines for run {RunId}", runId);
                throw;
            }
        }

        /// <summary>
        /// Marks one employee's entry paid in a Processed run. Paying the last unpaid entry also
        /// moves the whole run to Paid.
        /// </summary>
        public async Task<Result<PayrollDashboardRowDto>> SendSalaryAsync(Guid runId, Guid employeeId)
        {
            if (runId == Guid.Empty || employeeId == Guid.Empty)
            {
                return Result<PayrollDashboardRowDto>.Failure("Run and employee are required.");
            }

            try
            {
                var run = await _payrollRunRepository.GetTrackedByIdAsync(runId);
                if (run is null)
                {
                    return Result<PayrollDashboardRowDto>.Failure("Payroll run not found.");
                }

                // A Finalized run refuses single payments. It can only be paid all at once through
                // TransitionRunAsync.
                if (run.Status is PayrollRunStatus.Paid or PayrollRunStatus.Finalized)
                {
                    return Result<PayrollDashboardRowDto>.Failure("This payroll run is locked and cannot accept new payments.");
                }

                // Draft and Cancelled runs fail here.
                if (run.Status != PayrollRunStatus.Processed)
                {
                    return Result<PayrollDashboardRowDto>.Failure("Payroll run must be processed before sending salary.");
                }

                var entry = await _payrollEntryRepository.GetTrackedByRunAndEmployeeAsync(runId, employeeId);
                if (entry is null)
                {
                    return Result<PayrollDashboardRowDto>.Failure("No payroll line found for this employee in the run.");
                }

                if (entry.Status == PayrollEntryStatus.Paid)
                {
                    return Result<PayrollDashboardRowDto>.Failure("Salary has already been sent for this employee.");
                }

                var wasAlreadyPaid = false;
                entry.Status = PayrollEntryStatus.Paid;

                var allEntries = await _payrollEntryRepository.GetTrackedByRunAsync(runId);
                // The run becomes Paid only when all of its entries are Paid. Example: four
                // entries with three already paid; paying the fourth moves the run to Paid and
                // sets PaidAt if it was unset.
                if (allEntries.Count > 0 && allEntries.All(x => x.Status == PayrollEntryStatus.Paid))
                {
                    run.Status = PayrollRunStatus.Paid;
                    run.PaidAt ??= DateTime.UtcNow;
                }

                await _payrollEntryRepository.UpdateRangeAsync(allEntries);
                await _payrollRunRepository.UpdateAsync(run);

                // Read back through GetByRunAndEmployeeAsync. That result supplies the employee
                // name for the notification and the returned dashboard row.
                var paidEntry = await _payrollEntryRepository.GetByRunAndEmployeeAsync(runId, employeeId);
                if (paidEntry is null)
                {
                    return Result<PayrollDashboardRowDto>.Failure("Salary was sent, but the payroll line could not be reloaded.");
                }
                _logger.LogInformation("Salary for employee {EmployeeId} in payroll run {RunId} marked as paid", employeeId, runId);
                if (!wasAlreadyPaid)
                {
                    await NotifyAsync("Salary Sent", $"Salary for {paidEntry.Employee.FullName} has been marked as sent.",
                        NotificationType.System, run.Id, nameof(PayrollRun));
                }
                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollDashboardRowDto>.Success(MapDashboardRow(paidEntry));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sending salary for employee {EmployeeId} in run {RunId}", employeeId, runId);
                throw;
            }
        }

        /// <summary>
        /// Filtering and paging are left to the adjustment repository. MapAdjustment needs each
        /// adjustment's employee loaded.
        /// </summary>
        public async Task<Result<PagedResult<PayrollAdjustmentDto>>> GetAdjustmentsAsync(PayrollAdjustmentFilterDto filter)
        {
            try
            {
                var page = await _payrollAdjustmentRepository.GetPagedAsync(filter);
                var items = page.Items.Select(MapAdjustment).ToList();
                var mapped = new PagedResult<PayrollAdjustmentDto>(items, page.TotalCount, page.Page, page.PageSize);
                await _unitOfWork.SaveChangesAsync();
                return Result<PagedResult<PayrollAdjustmentDto>>.Success(mapped);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error listing payroll adjustments");
                throw;
            }
        }

        public async Task<Result<PayrollAdjustmentDto>> GetAdjustmentAsync(Guid id)
        {
            if (id == Guid.Empty)
            {
                return Result<PayrollAdjustmentDto>.Failure("Adjustment ID cannot be empty");
            }

            try
            {
                var entity = await _payrollAdjustmentRepository.GetDetailAsync(id);
                if (entity is null)
                {
                    return Result<PayrollAdjustmentDto>.Failure("Adjustment not found.");
                }

                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollAdjustmentDto>.Success(MapAdjustment(entity));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting payroll adjustment {Id}", id);
                throw;
            }
        }

        /// <summary>
        /// Month is validated but year is passed through as given. The repository returns the bonus
        /// total, the deduction total and a count, optionally limited to one run.
        /// </summary>
        public async Task<Result<PayrollAdjustmentSummaryDto>> GetAdjustmentSummaryAsync(
            int year,
            int month,
            Guid? payrollRunId)
        {
            if (month is < 1 or > 12)
            {
                return Result<PayrollAdjustmentSummaryDto>.Failure("Month must be between 1 and 12.");
            }

            try
            {
                var (totalBonuses, totalDeductions, count) = await _payrollAdjustmentRepository.GetSummaryForPeriodAsync(
                    year,
                    month,
                    payrollRunId);

                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollAdjustmentSummaryDto>.Success(new PayrollAdjustmentSummaryDto(
                    totalBonuses,
                    totalDeductions,
                    count));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading adjustment summary");
                throw;
            }
        }

        /// <summary>
        /// Validates the request, checks that the employee and the optional run exist, refuses runs
        /// with paid entries, then stores the adjustment. No entry is recalculated here; the amount
        /// reaches payroll on the next processing pass.
        /// </summary>
        public async Task<Result<PayrollAdjustmentDto>> CreateAdjustmentAsync(CreatePayrollAdjustmentDto dto)
        {
            if (dto.EmployeeId == Guid.Empty)
            {
                return Result<PayrollAdjustmentDto>.Failure("Employee is required.");
            }

            // Amount is always positive. AdjustmentType, not the sign, decides whether
            // ApplyRecalculation adds it to gross as a bonus or to deductions.
            if (dto.Amount <= 0)
            {
                return Result<PayrollAdjustmentDto>.Failure("Amount must be greater than zero.");
            }

            if (string.IsNullOrWhiteSpace(dto.Reason))
            {
                return Result<PayrollAdjustmentDto>.Failure("Reason is required.");
            }

            try
            {
                if (!await _employeeRepository.ExistsAsync(dto.EmployeeId))
                {
                    return Result<PayrollAdjustmentDto>.Failure("Employee not found.");
                }

                if (dto.PayrollRunId.HasValue && !await _payrollRunRepository.ExistsAsync(dto.PayrollRunId.Value))
                {
                    return Result<PayrollAdjustmentDto>.Failure("Payroll run not found.");
                }

                var guard = await EnsureRunAdjustmentsAllowedAsync(dto.PayrollRunId);
                if (!guard.IsSuccess)
                {
                    return Result<PayrollAdjustmentDto>.Failure(guard.Error);
                }

                // The reason is stored trimmed. A null PayrollRunId leaves the adjustment without
                // a run.
                var entity = new PayrollAdjustment
                {
                    EmployeeId = dto.EmployeeId,
                    PayrollRunId = dto.PayrollRunId,
                    AdjustmentType = dto.AdjustmentType,
                    Amount = dto.Amount,
                    EffectiveDate = dto.EffectiveDate,
                    Reason = dto.Reason.Trim()
                };

                await _payrollAdjustmentRepository.AddAsync(entity);
                // Reloaded through GetDetailAsync so MapAdjustment can read the employee's name,
                // code and picture.
                var detail = await _payrollAdjustmentRepository.GetDetailAsync(entity.Id);
                _logger.LogInformation("Created payroll adjustment {Id} for employee {EmployeeId}", entity.Id, dto.EmployeeId);
                // The :C format uses the current culture's currency symbol, not the run's or the
                // employee's currency.
                await NotifyAsync("Payroll Adjustment Created",
                    $"A {dto.AdjustmentType} adjustment of {dto.Amount:C} has been created.",
                    NotificationType.System, entity.Id, nameof(PayrollAdjustment));
                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollAdjustmentDto>.Success(MapAdjustment(detail!));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating payroll adjustment");
                throw;
            }
        }

        /// <summary>
        /// Replaces every editable field. A null PayrollRunId in the request detaches the
        /// adjustment from its run.
        /// </summary>
        public async Task<Result<PayrollAdjustmentDto>> UpdateAdjustmentAsync(Guid id, UpdatePayrollAdjustmentDto dto)
        {
            if (id == Guid.Empty)
            {
                return Result<PayrollAdjustmentDto>.Failure("Adjustment ID cannot be empty");
            }

            if (dto.Amount <= 0)
            {
                return Result<PayrollAdjustmentDto>.Failure("Amount must be greater than zero.");
            }

            if (string.IsNullOrWhiteSpace(dto.Reason))
            {
                return Result<PayrollAdjustmentDto>.Failure("Reason is required.");
            }

            try
            {
                var entity = await _payrollAdjustmentRepository.GetTrackedByIdAsync(id);
                if (entity is null)
                {
                    return Result<PayrollAdjustmentDto>.Failure("Adjustment not found.");
                }

                if (dto.PayrollRunId.HasValue && !await _payrollRunRepository.ExistsAsync(dto.PayrollRunId.Value))
                {
                    return Result<PayrollAdjustmentDto>.Failure("Payroll run not found.");
                }

                // The run the adjustment currently belongs to is checked, and so is the run it is
                // moved to when that differs.
                var guard = await EnsureRunAdjustmentsAllowedAsync(entity.PayrollRunId);
                // When the request clears the run or keeps the same run, only the current run is
                // checked.
                if (guard.IsSuccess && dto.PayrollRunId.HasValue && dto.PayrollRunId != entity.PayrollRunId)
                {
                    guard = await EnsureRunAdjustmentsAllowedAsync(dto.PayrollRunId);
                }
                if (!guard.IsSuccess)
                {
                    return Result<PayrollAdjustmentDto>.Failure(guard.Error);
                }

                entity.PayrollRunId = dto.PayrollRunId;
                entity.AdjustmentType = dto.AdjustmentType;
                entity.Amount = dto.Amount;
                entity.EffectiveDate = dto.EffectiveDate;
                entity.Reason = dto.Reason.Trim();

                await _payrollAdjustmentRepository.UpdateAsync(entity);
                var refreshed = await _payrollAdjustmentRepository.GetDetailAsync(id);
                _logger.LogInformation("Updated payroll adjustment {Id}", id);
                await NotifyAsync("Payroll Adjustment Updated", "Payroll adjustment has been updated.",
                    NotificationType.System, id, nameof(PayrollAdjustment));
                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollAdjustmentDto>.Success(MapAdjustment(refreshed!));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating payroll adjustment {Id}", id);
                throw;
            }
        }

        /// <summary>
        /// The existence check gives a Failure for an unknown id. The tracked load then supplies
        /// the run id for the paid-entry guard.
        /// </summary>
        public async Task<Result<bool>> DeleteAdjustmentAsync(Guid id)
        {
            if (id == Guid.Empty)
            {
                return Result<bool>.Failure("Adjustment ID cannot be empty");
            }

            try
            {
                if (!await _payrollAdjustmentRepository.ExistsAsync(id))
                {
                    return Result<bool>.Failure("Adjustment not found.");
                }

                var existing = await _payrollAdjustmentRepository.GetTrackedByIdAsync(id);
                if (existing is not null)
                {
                    var guard = await EnsureRunAdjustmentsAllowedAsync(existing.PayrollRunId);
                    if (!guard.IsSuccess)
                    {
                        return Result<bool>.Failure(guard.Error);
                    }
                }

                await _payrollAdjustmentRepository.DeleteAsync(id);
                _logger.LogInformation("Deleted payroll adjustment {Id}", id);
                await NotifyAsync("Payroll Adjustment Deleted", "Payroll adjustment has been deleted.",
                    NotificationType.System);
                await _unitOfWork.SaveChangesAsync();
                return Result<bool>.Success(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting payroll adjustment {Id}", id);
                throw;
            }
        }

        /// <summary>
        /// Reports gross, deductions and additions for one run, along with employee cost, the
        /// change in gross against the previous month, and deductions as a share of gross.
        /// </summary>
        public async Task<Result<PayrollReportsSummaryDto>> GetReportsSummaryAsync(
            int? year,
            int? month,
            Guid? payrollRunId)
        {
            try
            {
                var run = await ResolveRunAsync(payrollRunId, year, month);
                if (run is null)
                {
                    return Result<PayrollReportsSummaryDto>.Failure("No payroll run found for reporting.");
                }

                var entries = await _payrollEntryRepository.GetByRunAsync(run.Id);
                var gross = entries.Sum(x => x.GrossPay);
                var ded = entries.Sum(x => x.TotalDeductions);
                var add = entries.Sum(x => x.AdditionsAmount);
                var employerCost = entries.Sum(x => x.EmployerCostAmount);
                // Employee cost here is gross plus employer cost. Example: gross 10,000 and
                // employer cost 1,500 give 11,500.
                var employeeCost = gross + employerCost;

                decimal? pctChange = null;
                // The prior run is the one for the previous calendar month, so January compares
                // with December of the year before. With no prior run, or a prior gross of zero,
                // the change stays null.
                var priorRun = await GetPriorMonthRunAsync(run.PeriodYear, run.PeriodMonth);
                if (priorRun is not null)
                {
                    var priorEntries = await _payrollEntryRepository.GetByRunAsync(priorRun.Id);
                    var priorGross = priorEntries.Sum(x => x.GrossPay);
                    if (priorGross > 0)
                    {
                        // Example: gross 11,000 against a prior 10,000 gives 1,000 / 10,000 × 100
                        // = 10.00.
                        pctChange = Math.Round((gross - priorGross) / priorGross * 100, 2);
                    }
                }

                // Example: deductions of 2,345 on gross 10,000 give 23.45. Zero gross gives null
                // instead of a division by zero.
                decimal? deductionsPct = gross > 0 ? Math.Round(ded / gross * 100, 2) : null;
                var dto = new PayrollReportsSummaryDto(gross, ded, add, employeeCost, pctChange, deductionsPct);
                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollReportsSummaryDto>.Success(dto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error building payroll reports summary");
                throw;
            }
        }

        public async Task<Result<List<PayrollTrendMonthDto>>> GetReportsTrendsAsync(int months = 6)
        {
            // months is clamped to 1–24, so 0 becomes 1 and 36 becomes 24. The repository picks
            // which completed runs come back, and they are sorted oldest first below.
            var window = Math.Clamp(months, 1, 24);

            try
            {
                var runs = await _payrollRunRepository.GetRecentCompletedRunsAsync(window);
                var series = new List<PayrollTrendMonthDto>();

                foreach (var run in runs.OrderBy(r => r.PeriodYear).ThenBy(r => r.PeriodMonth))
                {
                    var entries = await _payrollEntryRepository.GetByRunAsync(run.Id);
                    var gross = entries.Sum(x => x.GrossPay);
                    var net = entries.Sum(x => x.NetPay);
                    // The label is the abbreviated month name in the current culture, upper-cased,
                    // such as MAR for month 3 under an English culture.
                    var label = new DateTime(run.PeriodYear, run.PeriodMonth, 1).ToString("MMM")
                        .ToUpperInvariant();
                    series.Add(new PayrollTrendMonthDto(run.PeriodYear, run.PeriodMonth, label, gross, net));
                }

                await _unitOfWork.SaveChangesAsync();
                return Result<List<PayrollTrendMonthDto>>.Success(series);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading payroll trends");
                throw;
            }
        }

        /// <summary>
        /// Splits the run's money into net pay, deductions and additions, and gives net pay's share
        /// of their sum.
        /// </summary>
        public async Task<Result<PayrollAllocationDto>> GetReportsAllocationAsync(
            int? year,
            int? month,
            Guid? payrollRunId)
        {
            try
            {
                var run = await ResolveRunAsync(payrollRunId, year, month);
                if (run is null)
                {
                    return Result<PayrollAllocationDto>.Failure("No payroll run found for reporting.");
                }

                var entries = await _payrollEntryRepository.GetByRunAsync(run.Id);
                var net = entries.Sum(x => x.NetPay);
                var ded = entries.Sum(x => x.TotalDeductions);
                var add = entries.Sum(x => x.AdditionsAmount);
                // Example: net 7,000, deductions 2,000 and additions 1,000 give a total of 10,000
                // and a net share of 70. The share is rounded to four decimals before becoming a
                // double, and is 0 when the total is not positive.
                var total = net + ded + add;
                var netPct = total > 0 ? (double)Math.Round(net / total * 100, 4) : 0d;

                await _unitOfWork.SaveChangesAsync();
                return Result<PayrollAllocationDto>.Success(new PayrollAllocationDto(net, ded, add, total, netPct));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error building payroll allocation");
                throw;
            }
        }

        public async Task<Result<PagedResult<PayrollReportEmployeeRowDto>>> GetReportsEmployeeBreakdownAsync(
            PayrollReportEmployeeFilterDto filter)
        {
            try
            {
                // The run comes from the filter's run id or period. The repository applies the
                // rest of the filter and the paging.
                var run = await ResolveRunAsync(filter.PayrollRunId, filter.PeriodYear, filter.PeriodMonth);
                if (run is null)
                {
                    return Result<PagedResult<PayrollReportEmployeeRowDto>>.Failure("No payroll run found.");
                }

                var page = await _payrollEntryRepository.GetByRunFilteredPagedAsync(run.Id, filter);
                var items = page.Items.Select(e => new PayrollReportEmployeeRowDto(
                    e.EmployeeId,
                    e.Employee.FullName,
                    e.Employee.Position?.Title,
                    e.Employee.EmployeeCode,
                    e.BasicSalary,
                    e.AdditionsAmount,
                    e.TotalDeductions,
                    e.NetPay,
                    e.Status,
                    e.Employee.ProfilePictureUrl,
                    e.Currency)).ToList();

                var mapped = new PagedResult<PayrollReportEmployeeRowDto>(items, page.TotalCount, page.Page, page.PageSize);
                await _unitOfWork.SaveChangesAsync();
                return Result<PagedResult<PayrollReportEmployeeRowDto>>.Success(mapped);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading payroll employee breakdown");
                throw;
            }
        }

        /// <summary>
        /// Builds a pay statement from one entry's stored figures without recalculating anything.
        /// Gross, deductions and net are copied from the entry, not summed from the listed lines.
        /// </summary>
        public async Task<Result<PayStatementDto>> GetPayStatementAsync(Guid runId, Guid employeeId)
        {
            if (runId == Guid.Empty || employeeId == Guid.Empty)
            {
                return Result<PayStatementDto>.Failure("Run and employee are required.");
            }

            try
            {
                var run = await _payrollRunRepository.GetByIdAsync(runId);
                if (run is null)
                {
                    return Result<PayStatementDto>.Failure("Payroll run not found.");
                }

                var entry = await _payrollEntryRepository.GetByRunAndEmployeeAsync(runId, employeeId);
                if (entry is null)
                {
                    return Result<PayStatementDto>.Failure("No payroll line found for this employee in the run.");
                }

                var emp = entry.Employee;
                // The four earnings lines are always listed, even when zero.
                var earnings = new List<PayStatementLineDto>
                {
                    new("Basic Salary", null, entry.BasicSalary, false),
                    new("House Rent Allowance", "HRA — 20% of Basic", entry.HouseRentAllowance, false),
                    new("Transport Allowance", null, entry.TransportAllowance, false),
                    new("Special Allowance", null, entry.SpecialAllowance, false)
                };

                // Shown only when positive. AdditionsAmount holds adjustment bonuses plus overtime
                // as set by ApplyRecalculation.
                if (entry.AdditionsAmount > 0)
                {
                    earnings.Add(new PayStatementLineDto("Bonuses / Overtime", null, entry.AdditionsAmount, false));
                }

                // Tax, provident fund and health lines always appear. Adjustment deductions and
                // late deductions are added only when positive.
                var deductions = new List<PayStatementLineDto>
                {
                    new("Income Tax (PAYE)", "Computed estimate on basic salary", entry.IncomeTaxAmount, false),
                    new("Provident Fund (PF)", null, entry.ProvidentFundAmount, false),
                    new("Health Insurance", null, entry.HealthInsuranceAmount, false)
                };

                if (entry.AdjustmentDeductionsAmount > 0)
                {
                    deductions.Add(new PayStatementLineDto("Other deductions (adjustments)", null, entry.AdjustmentDeductionsAmount, false));
                }

                if (entry.LateDeductionAmount > 0)
                {
                    deductions.Add(new PayStatementLineDto("Late / Early departure", "Attendance late and early-departure hours", entry.LateDeductionAmount, false));
                }

                var gross = entry.GrossPay;
                var totalDeductions = entry.TotalDeductions;
                var net = entry.NetPay;

                DateOnly payDate;
                // A Paid run with PaidAt uses the actual paid date. Otherwise the pay date is the
                // last day of the period month; for month 4 the first day plus one month minus one
                // day gives the 30th.
                if (run.Status == PayrollRunStatus.Paid && run.PaidAt.HasValue)
                {
                    payDate = DateOnly.FromDateTime(run.PaidAt.Value);
                }
                else
                {
                    payDate = new DateOnly(run.PeriodYear, run.PeriodMonth, 1).AddMonths(1).AddDays(-1);
                }

                // The payment label shows the bank name when one is set, else "Bank Transfer",
                // followed by the masked account.
                var maskedAccount = MaskBankAccount(emp.BankAccountNumber);
                var paymentMethodLabel = string.IsNullOrEmpty(emp.BankName)
                    ? $"Bank Transfer • {maskedAccount}"
                    : $"{emp.BankName} • {maskedAccount}";

                var dto = new PayStatementDto(
                    run.Id,
                    run.PeriodYear,
                    run.PeriodMonth,
                    emp.Id,
                    emp.FullName,
                    emp.Position?.Title,
                    emp.EmployeeCode,
                    emp.Department?.Name,
                    paymentMethodLabel,
                    payDate,
                    earnings,
                    deductions,
                    gross,
                    totalDeductions,
                    net,
                    entry.Currency);

                await _unitOfWork.SaveChangesAsync();
                return Result<PayStatementDto>.Success(dto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error building pay statement for employee {EmployeeId}", employeeId);
                throw;
            }
        }

        /// <summary>
        /// Shared by adjustment create, update and delete. No run id always passes, and a run with
        /// any paid entry fails. The run status itself is not checked here.
        /// </summary>
        private async Task<Result<bool>> EnsureRunAdjustmentsAllowedAsync(Guid? payrollRunId)
        {
            if (!payrollRunId.HasValue)
            {
                await _unitOfWork.SaveChangesAsync();
                return Result<bool>.Success(true);
            }

            if (await _payrollEntryRepository.HasAnyPaidEntryAsync(payrollRunId.Value))
            {
                return Result<bool>.Failure("Adjustments cannot be changed after salary payments have started for this payroll run.");
            }

            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }

        /// <summary>
        /// Errors from the notification service are logged and not rethrown, so a caller's result
        /// never depends on them. The recipient userId defaults to null, and no caller in this
        /// class passes one.
        /// </summary>
        private async Task NotifyAsync(string title, string message, NotificationType type,
            Guid? relatedEntityId = null, string? relatedEntityType = null, Guid? userId = null)
        {
            try
            {
                await _notificationService.CreateAsync(new CreateNotificationDto(
                    userId, title, message, type, null, relatedEntityType, relatedEntityId));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create notification: {Title}", title);
            }
        }

        /// <summary>
        /// Precedence is an explicit run id, then year and month when both are given, then the
        /// latest run. A year without a month falls through to the latest run.
        /// </summary>
        private async Task<PayrollRun?> ResolveRunAsync(Guid? payrollRunId, int? year, int? month)
        {
            if (payrollRunId.HasValue)
            {
                return await _payrollRunRepository.GetByIdAsync(payrollRunId.Value);
            }

            if (year.HasValue && month.HasValue)
            {
                return await _payrollRunRepository.GetByPeriodAsync(year.Value, month.Value);
            }

            return await _payrollRunRepository.GetLatestAsync();
        }

        private async Task<PayrollRun?> GetPriorMonthRunAsync(int year, int month)
        {
            // AddMonths rolls the year over, so month 1 of a year becomes month 12 of the year
            // before.
            var prior = new DateTime(year, month, 1).AddMonths(-1);
            return await _payrollRunRepository.GetByPeriodAsync(prior.Year, prior.Month);
        }

        /// <summary>
        /// Walks the exception and each of its inner exceptions, matching message text against the
        /// named index, generic duplicate-key wording or the two listed numbers. Any message
        /// containing one of these strings counts as a conflict.
        /// </summary>
        private static bool IsUniquePeriodConflict(Exception ex)
        {
            // The loop stops when InnerException is null. The ! only affects nullability analysis.
            for (var current = ex; current is not null; current = current.InnerException!)
            {
                var message = current.Message;
                if (message.Contains("UX_PayrollRuns_Period", StringComparison.OrdinalIgnoreCase)
                    || message.Contains("UNIQUE KEY", StringComparison.OrdinalIgnoreCase)
                    || message.Contains("duplicate key", StringComparison.OrdinalIgnoreCase)
                    || message.Contains("2601")
                    || message.Contains("2627"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the run, including the stored totals that AggregateRunTotals sets during
        /// processing.
        /// </summary>
        private static PayrollRunDto MapRun(PayrollRun run) => new(
            run.Id,
            run.PeriodYear,
            run.PeriodMonth,
            run.PeriodStartDate,
            run.PeriodEndDate,
            run.Status,
            run.ProcessedAt,
            run.PaidAt,
            run.Notes,
            run.TotalGrossPay,
            run.TotalDeductions,
            run.TotalAdditions,
            run.TotalNetPay,
            run.TotalEmployerCost,
            run.Currency);

        /// <summary>
        /// Needs entry.Employee loaded; Department may be null.
        /// </summary>
        private static PayrollDashboardRowDto MapDashboardRow(PayrollEntry entry) => new(
            entry.EmployeeId,
            entry.Employee.FullName,
            entry.Employee.EmployeeCode,
            entry.Employee.Department?.Name,
            entry.BasicSalary,
            entry.TotalDeductions,
            entry.NetPay,
            entry.Status);

        /// <summary>
        /// Masks the account before mapping. Position and Department may be null, but Employee must
        /// be loaded.
        /// </summary>
        private static PayrollRunLineDto MapLine(PayrollEntry x)
        {
            var masked = MaskBankAccount(x.Employee.BankAccountNumber);
            return new PayrollRunLineDto(
                x.Id,
                x.EmployeeId,
                x.Employee.FullName,
                x.Employee.Position?.Title,
                x.Employee.EmployeeCode,
                x.Employee.Department?.Name,
                x.BasicSalary,
                x.AdditionsAmount,
                x.TotalDeductions,
                x.NetPay,
                x.Employee.ProfilePictureUrl,
                masked,
                x.Currency);
        }

        /// <summary>
        /// Needs the adjustment's Employee loaded, which is why create and update reload through
        /// GetDetailAsync before mapping.
        /// </summary>
        private static PayrollAdjustmentDto MapAdjustment(PayrollAdjustment x) => new(
            x.Id,
            x.EmployeeId,
            x.Employee.FullName,
            x.Employee.EmployeeCode,
            x.Employee.ProfilePictureUrl,
            x.PayrollRunId,
            x.AdjustmentType,
            x.Amount,
            x.EffectiveDate,
            x.Reason);

        /// <summary>
        /// Amounts read from a contract's benefits JSON. A null field means the contract sets
        /// nothing there, and the calculated figure stays.
        /// </summary>
        private sealed record ContractBenefitAmounts(
            decimal? HealthInsurance,
            decimal? SocialInsurance,
            decimal? IncomeTax);

        /// <summary>
        /// Every day category counts as scheduled, pending days included.
        /// </summary>
        private static decimal ResolveTimesheetScheduledDays(Timesheet timesheet) =>
            timesheet.PresentDays
            + timesheet.AbsentDays
            + timesheet.LeaveDays
            + timesheet.UnpaidLeaveDays
            + timesheet.PendingDays
            + timesheet.HolidayDays;

        private static decimal ResolveTimesheetPaidDays(Timesheet timesheet) =>
            // Absence, unpaid leave and pending review are excluded.
            timesheet.PresentDays + timesheet.LeaveDays + timesheet.HolidayDays;

        /// <summary>
        /// Late and early-departure hours are added together and priced at the same hourly rate.
        /// </summary>
        private static decimal ResolveEffectiveLateHours(Timesheet timesheet) =>
            timesheet.LateHours + timesheet.EarlyDepartureHours;

        /// <summary>
        /// Paid days as a share of scheduled days, capped at 1. Example: 18 present, 2 leave, 1
        /// holiday, 1 absent and 1 unpaid leave give 21 / 23 ≈ 0.913. Zero scheduled days give 1,
        /// so basic is not reduced.
        /// </summary>
        private static decimal ResolveAttendancePayFactor(Timesheet timesheet)
        {
            var scheduledDays = ResolveTimesheetScheduledDays(timesheet);
            if (scheduledDays <= 0)
            {
                return 1m;
            }

            var paidDays = ResolveTimesheetPaidDays(timesheet);
            var factor = paidDays / scheduledDays;
            return Math.Min(1m, factor);
        }

        /// <summary>
        /// Returns a day-weighted average monthly salary over the days the employee is employed
        /// within the period, following compensation changes by effective date. With no salary
        /// change it returns the contract salary, else the employee's salary, else 0. Proration for
        /// partial employment happens in ApplyRecalculation, not here.
        /// </summary>
        private static decimal ResolveBasicSalaryForPeriod(
            Employee emp,
            Contract? currentContract,
            IReadOnlyList<CompensationChange> compensationChanges,
            DateOnly periodStart,
            DateOnly periodEnd)
        {
            var fallback = currentContract?.Salary ?? emp.Salary ?? 0m;
            var hireDate = emp.HireDate ?? periodStart;
            var terminationDate = emp.TerminationDate ?? periodEnd;
            // The employment window is clamped to the period. No hire date counts as employed from
            // the period start, and no termination date as employed through its end.
            var effectiveStart = hireDate > periodStart ? hireDate : periodStart;
            var effectiveEnd = terminationDate < periodEnd ? terminationDate : periodEnd;

            // Hired after the period or terminated before it gives a basic of 0.
            if (effectiveStart > effectiveEnd)
            {
                return 0m;
            }

            var periodDays = effectiveEnd.DayNumber - effectiveStart.DayNumber + 1;
            if (periodDays <= 0)
            {
                return fallback;
            }

            // Changes without a NewSalary are ignored. Ties on effective date are broken by
            // CreatedAt, so the later record wins.
            var ordered = compensationChanges
                .Where(c => c.NewSalary.HasValue)
                .OrderBy(c => c.EffectiveDate)
                .ThenBy(c => c.CreatedAt)
                .ToList();

            decimal SalaryOn(DateOnly day)
            {
                // Days before the first change use the fallback salary.
                var salaryChange = ordered.LastOrDefault(c => c.EffectiveDate <= day);
                return salaryChange?.NewSalary ?? fallback;
            }

            if (ordered.Count == 0)
            {
                return fallback;
            }

            // Example: a 30-day window paid at 10,000 for 10 days and at 12,000 from day 11 gives
            // (100,000 + 240,000) / 30 = 11,333.33.
            decimal totalSalaryDays = 0;
            for (var day = effectiveStart; day <= effectiveEnd; day = day.AddDays(1))
            {
                totalSalaryDays += SalaryOn(day);
            }

            return Math.Round(totalSalaryDays / periodDays, 2);
        }

        /// <summary>
        /// Sets every amount of one entry from basic pay, attendance, adjustments, contract
        /// benefits, and either the active components or built-in rates. No earlier amount on the
        /// entry is read, so a rerun fully replaces the previous figures.
        /// </summary>
        private static void ApplyRecalculation(
            PayrollEntry entry,
            IReadOnlyList<PayrollAdjustment> adjustments,
            Employee emp,
            Contract? currentContract,
            IReadOnlyList<CompensationChange> compensationChanges,
            Timesheet? timesheet,
            DateOnly periodStart,
            DateOnly periodEnd,
            IReadOnlyList<PayrollComponent> components,
            bool useComponents)
        {
            var basic = ResolveBasicSalaryForPeriod(emp, currentContract, compensationChanges, periodStart, periodEnd);
            // A timesheet counts only when it has scheduled days. Basic is then scaled by
            // attendance rather than by hire and termination dates.
            var hasSourceTimesheet = timesheet is not null && ResolveTimesheetScheduledDays(timesheet) > 0;
            if (hasSourceTimesheet)
            {
                // Example: basic 9,000 with a factor of 21/23 gives 8,217.39.
                basic = Math.Round(basic * ResolveAttendancePayFactor(timesheet!), 2);
            }
            else
            {
                // Without a usable timesheet, basic is prorated by employed calendar days over the
                // whole period. Example: a 30-day period with hire on day 21 gives 10 / 30, so
                // 9,000 becomes 3,000.00; a factor of 1 leaves basic unchanged.
                var hireDate = emp.HireDate ?? periodStart;
                var terminationDate = emp.TerminationDate ?? periodEnd;
                var effectiveStart = hireDate > periodStart ? hireDate : periodStart;
                var effectiveEnd = terminationDate < periodEnd ? terminationDate : periodEnd;
                var periodDays = periodEnd.DayNumber - periodStart.DayNumber + 1;
                var workedDays = Math.Max(0, effectiveEnd.DayNumber - effectiveStart.DayNumber + 1);
                var attendanceFactor = periodDays > 0 ? (decimal)workedDays / periodDays : 1m;
                if (attendanceFactor < 1m)
                {
                    basic = Math.Round(basic * attendanceFactor, 2);
                }
            }

            // Adjustments are summed per type for this employee only; other adjustment types are
            // ignored.
            var adjustmentBonuses = adjustments
                .Where(a => a.EmployeeId == emp.Id && a.AdjustmentType == PayrollAdjustmentType.Bonus)
                .Sum(a => a.Amount);
            var adjustmentDeductions = adjustments
                .Where(a => a.EmployeeId == emp.Id && a.AdjustmentType == PayrollAdjustmentType.Deduction)
                .Sum(a => a.Amount);
            var contractBenefits = ParseContractBenefits(currentContract?.BenefitsJson);

            decimal hra = 0, transport = 0, special = 0, overtime = 0, lateDeduct = 0;
            decimal tax = 0, pf = 0, health = 0;
            var lateHours = timesheet is not null ? ResolveEffectiveLateHours(timesheet) : 0m;

            // Component mode applies whenever at least one active component exists; the built-in
            // rates are used only when there is none.
            if (useComponents)
            {
                // Earnings formulas can use Basic, OvertimeHours and LateHours, matched
                // case-insensitively. GrossPay is added only after the earnings pass, so only
                // non-earning components can use it.
                var variables = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Basic"] = basic,
                    ["OvertimeHours"] = timesheet?.OvertimeHours ?? 0m,
                    ["LateHours"] = lateHours
                };

                var evaluations = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
                // Gross starts from basic plus adjustment bonuses. BASIC and BONUS earnings are
                // evaluated but not added again, so basic pay and bonuses are not counted twice.
                var grossPay = basic + adjustmentBonuses;

                foreach (var component in components.Where(c => c.Type == ComponentType.Earning && c.IsActive))
                {
                    var amount = EvaluateComponent(component, variables);
                    evaluations[component.Code] = amount;

                    switch (component.Code)
                    {
                        case "BASIC":
                        case "BONUS":
                            break;
                        default:
                            grossPay += amount;
                            break;
                    }
                }

                // Whatever a BONUS component evaluated to is replaced by the adjustment bonus
                // total.
                evaluations["BONUS"] = adjustmentBonuses;
                variables["GrossPay"] = grossPay;

                // Deductions and other non-earning components see GrossPay and are evaluated in
                // the order of the component list.
                foreach (var component in components.Where(c => c.Type != ComponentType.Earning && c.IsActive))
                {
                    var amount = EvaluateComponent(component, variables);
                    evaluations[component.Code] = amount;
                }

                // Overridden the same way as BONUS: the ADJUSTMENT_DEDUCT entry always holds the
                // adjustment deduction total.
                evaluations["ADJUSTMENT_DEDUCT"] = adjustmentDeductions;

                // Only these fixed codes feed entry fields. Earnings with other codes still reach
                // gross through the default case above, while non-earning components with other
                // codes affect nothing.
                hra = evaluations.GetValueOrDefault("HRA");
                transport = evaluations.GetValueOrDefault("TRANSPORT");
                special = evaluations.GetValueOrDefault("SPECIAL");
                overtime = evaluations.GetValueOrDefault("OVERTIME");
                tax = evaluations.GetValueOrDefault("TAX");
                pf = evaluations.GetValueOrDefault("PF");
                health = evaluations.GetValueOrDefault("HEALTH");
                lateDeduct = evaluations.GetValueOrDefault("LATE_DEDUCT");
                // Contract benefit amounts replace the component results for tax, provident fund
                // and health.
                ApplyContractBenefitOverrides(contractBenefits, ref tax, ref pf, ref health);

                entry.GrossPay = grossPay;
                entry.TotalDeductions = tax + pf + health + lateDeduct + adjustmentDeductions;
                entry.NetPay = entry.GrossPay - entry.TotalDeductions;
                // Employer cost is just the EMPLOYER_COST component's value, or 0 when there is
                // none.
                entry.EmployerCostAmount = evaluations.GetValueOrDefault("EMPLOYER_COST");
            }
            else
            {
                // Example for basic 5,000: HRA 1,000, transport 450, special min(1,200, 700) =
                // 700, tax 900, PF min(382.50, 650) = 382.50, health 280.
                hra = Math.Round(basic * 0.20m, 2);
                // A flat 450 from a basic of 4,000 up, otherwise 5% of basic, so 3,000 gives 150.
                transport = basic >= 4000m ? 450m : Math.Round(Math.Max(0m, basic * 0.05m), 2);
                special = Math.Min(1200m, Math.Round(basic * 0.14m, 2));
                tax = Math.Round(basic * 0.18m, 2);
                // The 650 cap is reached from a basic of about 8,497 upward.
                pf = Math.Min(Math.Round(basic * 0.0765m, 2), 650m);
                health = basic >= 5000m ? 280m : Math.Round(basic * 0.05m, 2);
                // Applied after the caps above, so a contract value is used exactly as given, even
                // above a cap.
                ApplyContractBenefitOverrides(contractBenefits, ref tax, ref pf, ref health);

                if (timesheet is not null)
                {
                    // Example: basic 8,650 divided by 173 gives 50 per hour, so 4 overtime hours
                    // add 200 and 3 late hours deduct 150. Without a timesheet, overtime and late
                    // deduction stay 0.
                    var hourlyRate = basic > 0 ? basic / 173m : 0m;
                    overtime = Math.Round(hourlyRate * timesheet.OvertimeHours, 2);
                    lateDeduct = Math.Round(hourlyRate * lateHours, 2);
                }

                // Example continuing basic 5,000 with no adjustments or overtime: gross 5,000 +
                // 1,000 + 450 + 700 = 7,150; deductions 900 + 382.50 + 280 = 1,562.50; net
                // 5,587.50; employer cost 7,150 × 0.15 = 1,072.50.
                entry.GrossPay = basic + hra + transport + special + adjustmentBonuses + overtime;
                entry.TotalDeductions = tax + pf + health + adjustmentDeductions + lateDeduct;
                entry.NetPay = entry.GrossPay - entry.TotalDeductions;
                entry.EmployerCostAmount = Math.Round(entry.GrossPay * 0.15m, 2);
            }

            // Records which timesheet fed this calculation. The fields are cleared when there is
            // none, so a rerun keeps no stale link.
            if (timesheet is not null)
            {
                entry.SourceTimesheetTotalWorkHours = timesheet.TotalWorkHours;
                entry.SourceTimesheetOvertimeHours = timesheet.OvertimeHours;
                // Rounded half away from zero, so 20.5 present days become 21.
                entry.SourceTimesheetPresentDays = (int)Math.Round(timesheet.PresentDays, MidpointRounding.AwayFromZero);
                entry.SourceTimesheetId = timesheet.Id;
            }
            else
            {
                entry.SourceTimesheetTotalWorkHours = null;
                entry.SourceTimesheetOvertimeHours = null;
                entry.SourceTimesheetPresentDays = null;
                entry.SourceTimesheetId = null;
            }

            entry.BasicSalary = basic;
            entry.HouseRentAllowance = hra;
            entry.TransportAllowance = transport;
            entry.SpecialAllowance = special;
            // Additions are adjustment bonuses plus overtime only; allowances are stored in their
            // own fields and are not included.
            entry.AdditionsAmount = adjustmentBonuses + overtime;
            entry.AdjustmentDeductionsAmount = adjustmentDeductions;
            entry.LateDeductionAmount = lateDeduct;
            entry.IncomeTaxAmount = tax;
            entry.ProvidentFundAmount = pf;
            entry.HealthInsuranceAmount = health;
            entry.LastCalculatedAtUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Reads optional tax, social or PF, and health amounts from a JSON object. Blank,
        /// non-object or malformed JSON yields all nulls, so nothing is overridden.
        /// </summary>
        private static ContractBenefitAmounts ParseContractBenefits(string? benefitsJson)
        {
            if (string.IsNullOrWhiteSpace(benefitsJson))
            {
                return new ContractBenefitAmounts(null, null, null);
            }

            try
            {
                using var doc = JsonDocument.Parse(benefitsJson);
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    return new ContractBenefitAmounts(null, null, null);
                }

                // Each field accepts several property names, compared case-insensitively. Example:
                // {"PF": "350.5"} gives SocialInsurance 350.50.
                return new ContractBenefitAmounts(
                    TryReadBenefitAmount(doc.RootElement, "healthInsurance", "health", "medicalInsurance", "medical"),
                    TryReadBenefitAmount(doc.RootElement, "socialInsurance", "social", "socialSecurity", "providentFund", "pf"),
                    TryReadBenefitAmount(doc.RootElement, "incomeTax", "tax", "paye"));
            }
            catch (JsonException)
            {
                return new ContractBenefitAmounts(null, null, null);
            }
        }

        /// <summary>
        /// Returns the first matching property, in document order, that holds a number or a numeric
        /// string, rounded to two decimals. A match with any other value is skipped and the search
        /// goes on.
        /// </summary>
        private static decimal? TryReadBenefitAmount(JsonElement root, params string[] names)
        {
            foreach (var property in root.EnumerateObject())
            {
                if (!names.Any(name => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                if (property.Value.ValueKind == JsonValueKind.Number && property.Value.TryGetDecimal(out var numberValue))
                {
                    return Math.Round(numberValue, 2);
                }

                // Parsed with NumberStyles.Any in the invariant culture, so "1,250.75" gives
                // 1,250.75.
                if (property.Value.ValueKind == JsonValueKind.String
                    && decimal.TryParse(property.Value.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed))
                {
                    return Math.Round(parsed, 2);
                }
            }

            return null;
        }

        /// <summary>
        /// A null benefit keeps the calculated value; a present one replaces it, even when it is 0.
        /// </summary>
        private static void ApplyContractBenefitOverrides(
            ContractBenefitAmounts benefits,
            ref decimal tax,
            ref decimal pf,
            ref decimal health)
        {
            if (benefits.IncomeTax.HasValue)
            {
                tax = benefits.IncomeTax.Value;
            }

            if (benefits.SocialInsurance.HasValue)
            {
                pf = benefits.SocialInsurance.Value;
            }

            if (benefits.HealthInsurance.HasValue)
            {
                health = benefits.HealthInsurance.Value;
            }
        }

        /// <summary>
        /// A fixed amount wins over any formula and is not capped. A blank formula or any
        /// evaluation error yields 0.
        /// </summary>
        private static decimal EvaluateComponent(PayrollComponent component, Dictionary<string, decimal> variables)
        {
            if (component.FixedAmount.HasValue)
            {
                return component.FixedAmount.Value;
            }

            if (string.IsNullOrWhiteSpace(component.FormulaExpression))
            {
                return 0;
            }

            try
            {
                var result = PayrollFormulaEngine.Evaluate(component.FormulaExpression, variables);
                // MinCap is applied before MaxCap. Example: a result of 120 with MinCap 150 and
                // MaxCap 500 becomes 150. If MinCap exceeds MaxCap, MaxCap wins because it is
                // applied last.
                if (component.MinCap.HasValue)
                {
                    result = Math.Max(result, component.MinCap.Value);
                }

                if (component.MaxCap.HasValue)
                {
                    result = Math.Min(result, component.MaxCap.Value);
                }

                return result;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stored bounds are used only when both are set; otherwise the run covers its whole
        /// calendar month.
        /// </summary>
        private static (DateOnly Start, DateOnly End) ResolveRunPeriodDates(PayrollRun run)
        {
            if (run.PeriodStartDate.HasValue && run.PeriodEndDate.HasValue)
            {
                return (run.PeriodStartDate.Value, run.PeriodEndDate.Value);
            }

            var start = new DateOnly(run.PeriodYear, run.PeriodMonth, 1);
            var end = new DateOnly(run.PeriodYear, run.PeriodMonth, DateTime.DaysInMonth(run.PeriodYear, run.PeriodMonth));
            return (start, end);
        }

        /// <summary>
        /// Loads timesheets sent to payroll for the run, passing both the resolved bounds and the
        /// raw stored ones. It keeps one per employee: the most recently sent, with a missing send
        /// time treated as the oldest.
        /// </summary>
        private async Task<IReadOnlyDictionary<Guid, Timesheet>> BuildTimesheetLookupAsync(PayrollRun run)
        {
            var sw = Stopwatch.StartNew();
            var (periodStart, periodEnd) = ResolveRunPeriodDates(run);
            var timesheets = await _timesheetRepository.GetSentToPayrollForPayrollProcessingAsync(
                run.PeriodYear,
                run.PeriodMonth,
                periodStart,
                periodEnd,
                run.PeriodStartDate,
                run.PeriodEndDate);
            _logger.LogInformation(
                "Timesheet slice for payroll run {RunId}: {Count} rows in {Ms}ms",
                run.Id,
                timesheets.Count,
                sw.ElapsedMilliseconds);

            return timesheets
                .GroupBy(t => t.EmployeeId)
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderByDescending(t => t.SentToPayrollAt ?? DateTime.MinValue).First());
        }

        /// <summary>
        /// Compares the resolved bounds, so a run without stored bounds matches only a slice that
        /// covers its full calendar month.
        /// </summary>
        private static bool PeriodMatchesTimesheetSlice(PayrollRun run, DateOnly periodStart, DateOnly periodEnd)
        {
            var (runStart, runEnd) = ResolveRunPeriodDates(run);
            return runStart == periodStart && runEnd == periodEnd;
        }

        /// <summary>
        /// The run's TotalEmployerCost is gross plus employer cost per entry, while an entry's
        /// EmployerCostAmount alone is the extra cost. Example: gross 7,150 and employer cost
        /// 1,072.50 add 8,222.50.
        /// </summary>
        private static void AggregateRunTotals(PayrollRun run, IReadOnlyList<PayrollEntry> entries)
        {
            run.TotalGrossPay = entries.Sum(e => e.GrossPay);
            run.TotalDeductions = entries.Sum(e => e.TotalDeductions);
            run.TotalAdditions = entries.Sum(e => e.AdditionsAmount);
            run.TotalNetPay = entries.Sum(e => e.NetPay);
            run.TotalEmployerCost = entries.Sum(e => e.GrossPay + e.EmployerCostAmount);
        }

        /// <summary>
        /// Shows only the last two digits, after every non-digit character is dropped. Example:
        /// "12-34 5678" keeps 12345678 and shows "•• 78". One or two digits are shown as they are,
        /// and blank input shows a dash.
        /// </summary>
        private static string MaskBankAccount(string? accountNumber)
        {
            if (string.IsNullOrWhiteSpace(accountNumber))
            {
                return "•• —";
            }

            var digits = new string(accountNumber.Where(char.IsDigit).ToArray());
            if (digits.Length <= 2)
            {
                return $"•• {digits}";
            }

            var suffix = digits[^2..];
            return $"•• {suffix}";
        }
    }
}
