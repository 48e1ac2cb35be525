/*
 * Runs the leave-request workflow: it checks and stores requests, counts their business days from
 * company business hours and holidays, and keeps per-employee leave balances in step as requests
 * move between states. A create holds days in the balance's Pending figure. An update moves that
 * hold to the new dates. An approve hands the held days to ApprovePendingAsync, and a reject
 * releases them. A delete releases Pending days or returns Used days, depending on status. The
 * read methods build the dashboard, lists, detail, calendar, balance table, history and reports
 * from the same repositories. Writes become durable only through IUnitOfWork.SaveChangesAsync.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Balance rows are keyed by employee, category and the year of a request's StartDate. Every
/// balance adjustment here uses that key together with GetBalanceCreditDays, so the amount held on
/// create matches the amount later released, approved or returned.
/// </summary>
public class LeaveService : ILeaveService
{
    private readonly ILeaveRequestRepository _leaveRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IUserRepository _userRepository;
    private readonly IHolidayRepository _holidayRepository;
    private readonly ICompanyProfileRepository _companyProfileRepository;
    private readonly ILeavePolicyRepository _leavePolicyRepository;
    /// <summary>
    /// Holds one balance row per employee, category and year, with Entitled, Used, Pending,
    /// CarriedOver and Remaining figures.
    /// </summary>
    private readonly IEmployeeLeaveBalanceRepository _balanceRepository;
    private readonly INotificationService _notificationService;
    private readonly ILogger<LeaveService> _logger;
    /// <summary>
    /// Repository calls only stage changes; nothing is persisted until SaveChangesAsync runs, which
    /// is why each write path ends with a save.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public LeaveService(
        ILeaveRequestRepository leaveRepository,
        IEmployeeRepository employeeRepository,
        IUserRepository userRepository,
        IHolidayRepository holidayRepository,
        ICompanyProfileRepository companyProfileRepository,
        ILeavePolicyRepository leavePolicyRepository,
        IEmployeeLeaveBalanceRepository balanceRepository,
        INotificationService notificationService,
        ILogger<LeaveService> logger,
        IUnitOfWork unitOfWork)
    {
        _leaveRepository = leaveRepository;
        _employeeRepository = employeeRepository;
        _userRepository = userRepository;
        _holidayRepository = holidayRepository;
        _companyProfileRepository = companyProfileRepository;
        _leavePolicyRepository = leavePolicyRepository;
        _balanceRepository = balanceRepository;
        _notificationService = notificationService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Returns pending, approved and rejected counts, the approved business days falling in the
    /// current UTC month, and up to five recent pending requests mapped for display.
    /// </summary>
    public async Task<Result<LeaveDashboardDto>> GetDashboardAsync()
    {
        try
        {
            // A status with no requests is absent from the dictionary; GetValueOrDefault below
            // turns that into 0.
            var counts = await _leaveRepository.CountByStatusAsync();
            var today = DateOnly.FromDateTime(DateTime.UtcNow);
            var monthStart = new DateOnly(today.Year, today.Month, 1);
            // The month end comes from DaysInMonth, so a 30-day month gives days 1 to 30 and a
            // leap-year February gives days 1 to 29.
            var monthEnd = new DateOnly(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month));
            var monthlyApproved = await _leaveRepository.SumApprovedBusinessDaysAsync(monthStart, monthEnd);
            var recent = await _leaveRepository.GetRecentPendingAsync(5);

            var live = new List<LeaveRequestListDto>();
            // Requests are mapped one at a time because each mapping awaits its own balance
            // lookups.
            foreach (var r in recent)
                live.Add(await MapToListDtoAsync(r));

            var dto = new LeaveDashboardDto(
                counts.GetValueOrDefault(LeaveRequestStatus.Pending),
                counts.GetValueOrDefault(LeaveRequestStatus.Approved),
                counts.GetValueOrDefault(LeaveRequestStatus.Rejected),
                monthlyApproved,
                live);
            await _unitOfWork.SaveChangesAsync();
            return Result<LeaveDashboardDto>.Success(dto);
        }
        catch (Exception ex)
        {
            // The error is logged and rethrown, so callers see the exception rather than a failed
            // Result.
            _logger.LogError(ex, "Error building leave dashboard");
            throw;
        }
    }

    public async Task<Result<PagedResult<LeaveRequestListDto>>> GetRequestsPagedAsync(LeaveRequestFilterDto filter)
    {
        try
        {
            // Filtering and paging are done by the repository; only the page items are remapped,
            // and the total count and page figures pass through unchanged.
            var paged = await _leaveRepository.GetPagedAsync(filter);
            var items = new List<LeaveRequestListDto>();
            foreach (var r in paged.Items)
                items.Add(await MapToListDtoAsync(r));

            var result = new PagedResult<LeaveRequestListDto>(items, paged.TotalCount, paged.Page, paged.PageSize);
            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<LeaveRequestListDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error listing leave requests");
            throw;
        }
    }

    public async Task<Result<LeaveRequestDetailDto>> GetRequestByIdAsync(Guid id)
    {
        // An empty id is rejected before any query runs.
        if (id == Guid.Empty)
        {
            return Result<LeaveRequestDetailDto>.Failure("Leave request ID cannot be empty");
        }

        try
        {
            var entity = await _leaveRepository.GetByIdWithDetailsAsync(id);
            if (entity is null)
            {
                return Result<LeaveRequestDetailDto>.Failure($"Leave request '{id}' not found");
            }

            // The detail mapping also computes the employee's entitlement and approved days for
            // the request's category.
            var dto = await MapToDetailDtoAsync(entity);
            await _unitOfWork.SaveChangesAsync();
            return Result<LeaveRequestDetailDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting leave request {Id}", id);
            throw;
        }
    }

    /// <summary>
    /// Checks run in a fixed order: the employee exists, the end is not before the start, a
    /// half-day covers one day, at least one business day is present, and there is no overlap. Only
    /// then is the balance checked. These checks sit outside the try block, so a failure returns a
    /// failed Result, while an exception thrown by these early lookups propagates without the error
    /// log.
    /// </summary>
    public async Task<Result<LeaveRequestDetailDto>> CreateRequestAsync(CreateLeaveRequestDto dto)
    {
        _logger.LogInformation("Creating leave request for employee {EmployeeId}", dto.EmployeeId);

        var employee = await _employeeRepository.GetWithDetailsAsync(dto.EmployeeId);
        if (employee is null)
        {
            return Result<LeaveRequestDetailDto>.Failure("Employee not found");
        }

        if (dto.EndDate < dto.StartDate)
        {
            return Result<LeaveRequestDetailDto>.Failure("End date cannot be before start date");
        }

        // A half-day is allowed only when StartDate equals EndDate; GetBalanceCreditDays relies on
        // the same condition to charge 0.5.
        if (dto.IsHalfDay && dto.StartDate != dto.EndDate)
        {
            return Result<LeaveRequestDetailDto>.Failure("Half-day leave must be a single calendar day");
        }

        // Holidays are fetched only for the requested range and passed to the business-day count.
        var holidays = await _holidayRepository.GetByDateRangeAsync(dto.StartDate, dto.EndDate);
        var businessDays = await CountBusinessDaysAsync(dto.StartDate, dto.EndDate, holidays);
        // A range in which every day is a non-working day or a holiday counts 0 and is refused
        // here.
        if (businessDays <= 0)
        {
            return Result<LeaveRequestDetailDto>.Failure("No business days in the selected range");
        }

        // Pending and approved requests block new dates, but rejected ones do not.
        if (await OverlapsAnotherRequestAsync(dto.EmployeeId, dto.StartDate, dto.EndDate))
        {
            return Result<LeaveRequestDetailDto>.Failure(OverlapMessage);
        }

        try
        {
            // The whole request is charged to the year of its start date, even if the range runs
            // into the next year.
            var year = dto.StartDate.Year;
            var entitled = await GetCategoryEntitlementAsync(employee, dto.Category);
            // The balance row is looked up by employee, category and start year, and the
            // entitlement computed from policy is passed in with the key.
            var balance = await _balanceRepository.GetOrCreateAsync(dto.EmployeeId, dto.Category, year, entitled);

            // A single-day half-day charges 0.5; anything else charges its business days. For
            // example, a Monday-to-Wednesday request with no holidays charges 3.
            var pendingCredit = GetBalanceCreditDays(
                dto.IsHalfDay, dto.StartDate, dto.EndDate, businessDays);
            // Remaining is compared with the charge. For example, Remaining 2 and a 3-day request
            // fail with both figures in the message.
            if (balance.Remaining < pendingCredit)
            {
                return Result<LeaveRequestDetailDto>.Failure(
                    $"Insufficient leave balance. Available: {balance.Remaining} days, Requested: {pendingCredit} days.");
            }

            var entity = new LeaveRequest
            {
                EmployeeId = dto.EmployeeId,
                StartDate = dto.StartDate,
                EndDate = dto.EndDate,
                Category = dto.Category,
                Status = LeaveRequestStatus.Pending,
                BusinessDays = businessDays,
                IsHalfDay = dto.IsHalfDay,
                Reason = dto.Reason
            };

            // The request is saved before the balance changes, and the pending hold follows in a
            // second save.
            await _leaveRepository.AddAsync(entity);
            await _unitOfWork.SaveChangesAsync();

            // The credit is recomputed from the stored entity. It uses the same inputs as
            // pendingCredit, so the value held equals the value that was checked.
            var credit = GetBalanceCreditDays(entity);
            await _balanceRepository.IncrementPendingAsync(dto.EmployeeId, dto.Category, year, credit);
            await _unitOfWork.SaveChangesAsync();

            // The reload brings in the related Employee and reviewer data that the detail mapping
            // reads.
            var reloaded = await _leaveRepository.GetByIdWithDetailsAsync(entity.Id);
            if (reloaded is null)
            {
                return Result<LeaveRequestDetailDto>.Failure("Leave request was created but could not be loaded.");
            }

            var mapped = await MapToDetailDtoAsync(reloaded);

            // If the employee has no linked user, requester is null and the notification is
            // created with no user id.
            var requester = await _userRepository.GetByEmployeeIdAsync(dto.EmployeeId);
            // NotifyAsync catches and logs its own errors, so a notification failure does not undo
            // or fail the saved request.
            await NotifyAsync(
                "Leave Request Submitted",
                $"{employee.FullName} requested {businessDays} day(s) of {ToDisplayCategory(dto.Category)} leave.",
                NotificationType.System,
                entity.Id,
                "LeaveRequest",
                requester?.Id);

            return Result<LeaveRequestDetailDto>.Success(mapped);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating leave request");
            throw;
        }
    }

    /// <summary>
    /// The request must still be Pending and must not overlap the employee's other pending or
    /// approved requests, excluding itself. The balance hold is moved from the old category and
    /// year to the new ones.
    /// </summary>
    public async Task<Result<LeaveRequestDetailDto>> UpdateRequestAsync(UpdateLeaveRequestDto dto)
    {
        if (dto.Id == Guid.Empty)
        {
            return Result<LeaveRequestDetailDto>.Failure("Leave request ID cannot be empty");
        }

        if (dto.EndDate < dto.StartDate)
        {
            return Result<LeaveRequestDetailDto>.Failure("End date cannot be before start date");
        }

        if (dto.IsHalfDay && dto.StartDate != dto.EndDate)
        {
            return Result<LeaveRequestDetailDto>.Failure("Half-day leave must be a single calendar day");
        }

        try
        {
            var entity = await _leaveRepository.GetByIdWithDetailsAsync(dto.Id);
            if (entity is null)
            {
                return Result<LeaveRequestDetailDto>.Failure($"Leave request '{dto.Id}' not found");
            }

            if (entity.Status != LeaveRequestStatus.Pending)
            {
                return Result<LeaveRequestDetailDto>.Failure("Only pending requests can be updated");
            }

            // Passing entity.Id stops the request from counting as an overlap with its own current
            // dates.
            if (await OverlapsAnotherRequestAsync(entity.EmployeeId, dto.StartDate, dto.EndDate, entity.Id))
            {
                return Result<LeaveRequestDetailDto>.Failure(OverlapMessage);
            }

            // BusinessDays is recomputed from the new dates. Only Pending requests reach this
            // point. The days held for the old dates move to the new ones, within the balance.
            var holidays = await _holidayRepository.GetByDateRangeAsync(dto.StartDate, dto.EndDate);
            var businessDays = await CountBusinessDaysAsync(dto.StartDate, dto.EndDate, holidays);
            // The old credit must be read before the entity fields are overwritten below, or the
            // release would use the new dates.
            var oldCredit = GetBalanceCreditDays(entity);
            var newCredit = GetBalanceCreditDays(dto.IsHalfDay, dto.StartDate, dto.EndDate, businessDays);
            // The balance is looked up for the new category and year. entity.Employee is expected
            // to be loaded by GetByIdWithDetailsAsync.
            var balance = await _balanceRepository.GetOrCreateAsync(entity.EmployeeId, dto.Category, dto.StartDate.Year,
                await GetCategoryEntitlementAsync(entity.Employee!, dto.Category));
            // The old hold is added back only when category and year are unchanged, because only
            // then does it sit in this same row. For example, Remaining 1, old 2, new 3 gives an
            // available figure of 3, which passes. With a different category, the old 2 is not
            // counted.
            var available = balance.Remaining
                + (dto.Category == entity.Category && dto.StartDate.Year == entity.StartDate.Year ? oldCredit : 0);
            if (available < newCredit)
            {
                return Result<LeaveRequestDetailDto>.Failure(
                    $"Insufficient leave balance. Available: {available} days, Requested: {newCredit} days.");
            }

            // The old hold is released and the new one added. When both refer to the same row, the
            // net change is newCredit minus oldCredit.
            await _balanceRepository.DecrementPendingAsync(entity.EmployeeId, entity.Category, entity.StartDate.Year, oldCredit);
            await _balanceRepository.IncrementPendingAsync(entity.EmployeeId, dto.Category, dto.StartDate.Year, newCredit);

            // These fields are overwritten only after both credits have been computed and applied.
            entity.StartDate = dto.StartDate;
            entity.EndDate = dto.EndDate;
            entity.Category = dto.Category;
            entity.Reason = dto.Reason;
            entity.IsHalfDay = dto.IsHalfDay;
            entity.BusinessDays = businessDays;

            await _leaveRepository.UpdateAsync(entity);
            await _unitOfWork.SaveChangesAsync();

            // If the reload returns null, the name and the mapping below fall back to the
            // in-memory entity.
            var reloaded = await _leaveRepository.GetByIdWithDetailsAsync(entity.Id);

            await NotifyAsync(
                "Leave Request Updated",
                (reloaded?.Employee?.FullName ?? entity.Employee?.FullName ?? "Employee") + "'s leave request has been updated.",
                NotificationType.System,
                entity.Id,
                "LeaveRequest");

            var mapped = await MapToDetailDtoAsync(reloaded ?? entity);
            return Result<LeaveRequestDetailDto>.Success(mapped);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating leave request {Id}", dto.Id);
            throw;
        }
    }

    /// <summary>
    /// Removes a request after undoing its balance effect. A Pending request gives back its held
    /// days, an Approved one gives back its used days, and a Rejected one holds nothing, so no
    /// balance call is made for it.
    /// </summary>
    public async Task<Result<bool>> DeleteRequestAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Leave request ID cannot be empty");
        }

        try
        {
            var entity = await _leaveRepository.GetByIdWithDetailsAsync(id);
            if (entity is null)
            {
                return Result<bool>.Failure($"Leave request '{id}' not found");
            }

            var year = entity.StartDate.Year;
            // The credit comes from the stored dates and half-day flag, so it matches what was
            // held or approved for this request.
            var balanceCredit = GetBalanceCreditDays(entity);

            if (entity.Status == LeaveRequestStatus.Pending)
            {
                await _balanceRepository.DecrementPendingAsync(
                    entity.EmployeeId, entity.Category, year, balanceCredit);
            }
            else if (entity.Status == LeaveRequestStatus.Approved)
            {
                await _balanceRepository.DecrementUsedAsync(
                    entity.EmployeeId, entity.Category, year, balanceCredit);
            }

            await _leaveRepository.DeleteAsync(id);
            // The message reads the loaded employee name. The deletion, the balance change and
            // anything the notification stages are all persisted by the single save that follows.
            await NotifyAsync("Leave Request Deleted", $"A leave request for {entity.Employee.FullName} has been deleted.", NotificationType.System);

            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting leave request {Id}", id);
            throw;
        }
    }

    public async Task<Result<LeaveRequestDetailDto>> ApproveRequestAsync(Guid id, Guid reviewerUserId)
    {
        return await SetStatusAsync(id, reviewerUserId, LeaveRequestStatus.Approved);
    }

    public async Task<Result<LeaveRequestDetailDto>> RejectRequestAsync(Guid id, Guid reviewerUserId)
    {
        return await SetStatusAsync(id, reviewerUserId, LeaveRequestStatus.Rejected);
    }

    /// <summary>
    /// Approves each distinct id through SetStatusAsync and returns how many succeeded. Failed
    /// items, such as those not found or not pending, are skipped silently. For example, ids A, A
    /// and B, where B is already rejected, give a result of 1.
    /// </summary>
    public async Task<Result<int>> ApproveBulkAsync(
        IReadOnlyList<Guid> ids,
        Guid reviewerUserId)
    {
        if (ids.Any(id => id == Guid.Empty))
        {
            return Result<int>.Failure("Leave request IDs cannot contain empty values");
        }

        if (reviewerUserId == Guid.Empty)
        {
            return Result<int>.Failure("Reviewer user ID cannot be empty");
        }

        // An empty list succeeds with 0 before the reviewer is looked up.
        if (ids.Count == 0)
        {
            await _unitOfWork.SaveChangesAsync();
            return Result<int>.Success(0);
        }

        // The reviewer is checked once here. SetStatusAsync checks the reviewer again for each id.
        var reviewer = await _userRepository.GetByIdAsync(reviewerUserId);
        if (reviewer is null)
        {
            return Result<int>.Failure("Reviewer user was not found");
        }

        var approved = 0;
        // Each SetStatusAsync call saves on its own, so approvals made before a later exception
        // stay committed.
        foreach (var id in ids.Distinct())
        {
            var outcome = await SetStatusAsync(id, reviewerUserId, LeaveRequestStatus.Approved);
            if (outcome.IsSuccess)
            {
                approved++;
            }
        }

        await _unitOfWork.SaveChangesAsync();
        return Result<int>.Success(approved);
    }

    /// <summary>
    /// Builds a current-UTC-year Annual balance row for every matching active employee, then pages
    /// in memory. Every row is built, including those not on the requested page. The total count is
    /// the full number of matching employees.
    /// </summary>
    public async Task<Result<PagedResult<LeaveBalanceRowDto>>> GetBalancesPagedAsync(LeaveBalanceFilterDto filter)
    {
        try
        {
            var year = DateTime.UtcNow.Year;
            var employees = await _employeeRepository.GetActiveForLeaveBalancesAsync(
                filter.SearchTerm,
                filter.DepartmentId);

            var rows = new List<LeaveBalanceRowDto>();
            foreach (var employee in employees)
            {
                var row = await BuildBalanceRowAsync(employee, year);
                rows.Add(row);
            }

            var totalCount = rows.Count;
            // The page is forced to at least 1 and the size to the range 1 to 200. For example,
            // page 0 with size 500 becomes page 1 with size 200, skipping nothing.
            var page = Math.Max(1, filter.Page);
            var pageSize = Math.Clamp(filter.PageSize, 1, 200);
            var pageItems = rows
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            var result = new PagedResult<LeaveBalanceRowDto>(pageItems, totalCount, page, pageSize);
            // Building rows can add balance rows through GetOrCreateAsync. A concurrent-create
            // failure during this save is logged as a warning and the page is still returned. Any
            // other exception reaches the outer catch.
            try
            {
                await _unitOfWork.SaveChangesAsync();
            }
            catch (Exception ex) when (LeaveBalanceConcurrency.IsConcurrentCreate(ex))
            {
                _logger.LogWarning(ex, "Concurrent leave balance create ignored for year {Year}", year);
            }
            return Result<PagedResult<LeaveBalanceRowDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading leave balances");
            throw;
        }
    }

    public async Task<Result<PagedResult<LeaveHistoryRowDto>>> GetHistoryPagedAsync(LeaveHistoryFilterDto filter)
    {
        try
        {
            var paged = await _leaveRepository.GetHistoryPagedAsync(filter);
            var items = new List<LeaveHistoryRowDto>();
            foreach (var r in paged.Items)
            {
                // A request with no reviewer shows a dash.
                var deciderEmail = r.ReviewedByUser?.Email ?? "—";
                // The time shown is the review time, or the creation time if the request was never
                // reviewed.
                var updated = r.ReviewedAt ?? r.CreatedAt;
                // Any status other than Approved is labelled Rejected.
                var label = r.Status == LeaveRequestStatus.Approved ? "Approved" : "Rejected";
                items.Add(new LeaveHistoryRowDto(
                    r.Id,
                    r.Employee.FullName,
                    r.Employee.EmployeeCode ?? "",
                    null,
                    GetInitials(r.Employee.FirstName, r.Employee.LastName),
                    false,
                    ToDisplayCategory(r.Category),
                    label,
                    deciderEmail,
                    updated.ToString("MMM dd, yyyy • hh:mm tt")));
            }

            var result = new PagedResult<LeaveHistoryRowDto>(items, paged.TotalCount, paged.Page, paged.PageSize);
            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<LeaveHistoryRowDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading leave history");
            throw;
        }
    }

    /// <summary>
    /// Returns a Sunday-first month grid. Blank cells pad the grid to whole weeks, and each day
    /// lists the approved leave covering it. The month is validated up front. A year outside
    /// DateOnly's range throws inside the try, where it is logged and rethrown.
    /// </summary>
    public async Task<Result<LeaveCalendarDto>> GetCalendarAsync(int year, int month, Guid? departmentId = null)
    {
        if (month < 1 || month > 12)
        {
            return Result<LeaveCalendarDto>.Failure("Month must be between 1 and 12");
        }

        try
        {
            var requests = await _leaveRepository.GetOverlappingMonthAsync(year, month, departmentId);

            var entryMap = new Dictionary<int, List<LeaveCalendarEntryDto>>();
            // The repository returns every status; the calendar shows approved leave only.
            foreach (var r in requests.Where(r => r.Status == LeaveRequestStatus.Approved))
            {
                // Each approved request is clipped to the month. For example, a request from the
                // 28th of the previous month to the 3rd adds entries on days 1, 2 and 3 only.
                var segStart = MaxDate(r.StartDate, new DateOnly(year, month, 1));
                var segEnd = MinDate(r.EndDate, new DateOnly(year, month, DateTime.DaysInMonth(year, month)));
                for (var d = segStart; d <= segEnd; d = d.AddDays(1))
                {
                    if (d.Month != month)
                    {
                        continue;
                    }

                    var day = d.Day;
                    if (!entryMap.TryGetValue(day, out var list))
                    {
                        list = new List<LeaveCalendarEntryDto>();
                        entryMap[day] = list;
                    }

                    list.Add(new LeaveCalendarEntryDto(r.Employee.FullName, CategoryToCalendarKey(r.Category)));
                }
            }

            var first = new DateOnly(year, month, 1);
            // DayOfWeek numbers Sunday as 0, so a month starting on a Wednesday gets 3 leading
            // blank cells.
            var leading = (int)first.DayOfWeek; // Sunday = 0
            var daysInMonth = DateTime.DaysInMonth(year, month);
            var today = DateOnly.FromDateTime(DateTime.UtcNow);

            var cells = new List<LeaveCalendarDayDto>();
            for (var i = 0; i < leading; i++)
            {
                cells.Add(new LeaveCalendarDayDto(null, false, Array.Empty<LeaveCalendarEntryDto>()));
            }

            for (var day = 1; day <= daysInMonth; day++)
            {
                entryMap.TryGetValue(day, out var raw);
                raw ??= new List<LeaveCalendarEntryDto>();
                // Today is judged by the UTC date.
                var isToday = year == today.Year && month == today.Month && day == today.Day;
                cells.Add(new LeaveCalendarDayDto(day, isToday, raw));
            }

            var usedCells = leading + daysInMonth;
            // Trailing blanks bring the cell count to a multiple of 7. For example, 3 leading
            // cells plus 31 days make 34, which needs 1 blank; 35 needs none, because the outer %
            // 7 turns 7 into 0.
            var trailing = (7 - (usedCells % 7)) % 7;
            for (var i = 0; i < trailing; i++)
            {
                cells.Add(new LeaveCalendarDayDto(null, false, Array.Empty<LeaveCalendarEntryDto>()));
            }

            var dto = new LeaveCalendarDto(year, month, cells);
            await _unitOfWork.SaveChangesAsync();
            return Result<LeaveCalendarDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error building leave calendar");
            throw;
        }
    }

    /// <summary>
    /// Without bounds, the range defaults to the current UTC calendar year. A request that only
    /// partly overlaps the range still contributes all of its stored BusinessDays. Half-days count
    /// as their stored whole-day count rather than the 0.5 credit used for balances.
    /// </summary>
    public async Task<Result<LeaveReportsSummaryDto>> GetReportsSummaryAsync(DateOnly? from, DateOnly? to)
    {
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var rangeStart = from ?? new DateOnly(today.Year, 1, 1);
        var rangeEnd = to ?? new DateOnly(today.Year, 12, 31);
        if (rangeEnd < rangeStart)
        {
            return Result<LeaveReportsSummaryDto>.Failure("Invalid date range");
        }

        try
        {
            var approvedInRange = await _leaveRepository.GetOverlappingRangeWithDetailsAsync(
                rangeStart,
                rangeEnd,
                LeaveRequestStatus.Approved);

            var totalDays = approvedInRange.Sum(x => x.BusinessDays);
            var byCategory = approvedInRange
                .GroupBy(x => x.Category)
                .ToDictionary(g => g.Key, g => g.Sum(x => x.BusinessDays));
            // With no approved requests this yields the default pair, whose Value of 0 produces a
            // dash and a ratio of 0. Ties keep the dictionary's enumeration order, because the
            // sort is stable.
            var topCategory = byCategory
                .OrderByDescending(kv => kv.Value)
                .FirstOrDefault();
            var mostUsedName = topCategory.Value == 0 ? "—" : ToDisplayCategory(topCategory.Key);
            // The share of all approved days taken by the top category. For example, Annual 30 out
            // of 40 total gives 0.75.
            var mostUsedRatio = totalDays == 0 ? 0d : (double)topCategory.Value / totalDays;

            // Only the number of rejected requests is used from this query.
            var rejectedInRange = await _leaveRepository.GetOverlappingRangeWithDetailsAsync(
                rangeStart,
                rangeEnd,
                LeaveRequestStatus.Rejected);

            var deptAgg = new List<(string Dept, int Days)>();
            foreach (var r in approvedInRange)
            {
                // Employees without a department are grouped under a dash.
                var deptName = r.Employee.Department?.Name ?? "—";
                deptAgg.Add((deptName, r.BusinessDays));
            }

            var deptTotals = deptAgg
                .GroupBy(x => x.Dept)
                .ToDictionary(g => g.Key, g => g.Sum(z => z.Days));
            // DefaultIfEmpty(0) keeps Max from throwing when there are no departments.
            var maxDept = deptTotals.Values.DefaultIfEmpty(0).Max();
            // Each department's bar is scaled against the busiest department. For example, 20 days
            // against a maximum of 40 gives 0.5.
            var rows = deptTotals
                .Select(kv => new LeaveDeptBreakdownDto(
                    kv.Key,
                    kv.Value,
                    maxDept == 0 ? 0d : (double)kv.Value / maxDept))
                .OrderByDescending(x => x.Days)
                .ToList();

            var distribution = byCategory
                .Select(kv => new LeaveTypeDistributionDto(ToDisplayCategory(kv.Key), kv.Value))
                .OrderByDescending(x => x.Days)
                .ToList();

            var dto = new LeaveReportsSummaryDto(
                totalDays,
                mostUsedName,
                mostUsedRatio,
                rejectedInRange.Count,
                rows,
                distribution);

            await _unitOfWork.SaveChangesAsync();
            return Result<LeaveReportsSummaryDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error building leave reports");
            throw;
        }
    }

    /// <summary>
    /// Shared by approve and reject. It requires an existing reviewer and a Pending request,
    /// adjusts the balance, then stamps the status, reviewer and UTC time. The balance change and
    /// the status change are persisted together in one save.
    /// </summary>
    private async Task<Result<LeaveRequestDetailDto>> SetStatusAsync(
        Guid id,
        Guid reviewerUserId,
        LeaveRequestStatus status)
    {
        if (id == Guid.Empty)
        {
            return Result<LeaveRequestDetailDto>.Failure("Leave request ID cannot be empty");
        }

        var reviewer = await _userRepository.GetByIdAsync(reviewerUserId);
        if (reviewer is null)
        {
            return Result<LeaveRequestDetailDto>.Failure("Reviewer user was not found");
        }

        try
        {
            var entity = await _leaveRepository.GetByIdWithDetailsAsync(id);
            if (entity is null)
            {
                return Result<LeaveRequestDetailDto>.Failure($"Leave request '{id}' not found");
            }

            if (entity.Status != LeaveRequestStatus.Pending)
            {
                return Result<LeaveRequestDetailDto>.Failure("Only pending requests can be approved or rejected");
            }

            var year = entity.StartDate.Year;
            var days = GetBalanceCreditDays(entity);

            if (status == LeaveRequestStatus.Approved)
            {
                // The request's own held days count as available: they are part of Pending.
                var balance = await _balanceRepository.GetAsync(entity.EmployeeId, entity.Category, year);
                // Min caps the credit at what is actually pending. For example, Remaining 0,
                // Pending 2 and a 2-day request give an available figure of 2, which passes.
                // Without a balance row there is no check, but ApprovePendingAsync is still
                // called.
                var available = balance is null ? 0 : balance.Remaining + Math.Min(balance.Pending, days);
                if (balance is not null && available < days)
                {
                    return Result<LeaveRequestDetailDto>.Failure(
                        $"Insufficient leave balance. Available: {available} days, Requested: {days} days.");
                }

                await _balanceRepository.ApprovePendingAsync(entity.EmployeeId, entity.Category, year, days);
            }
            else if (status == LeaveRequestStatus.Rejected)
            {
                // A rejection releases the request's held days.
                await _balanceRepository.DecrementPendingAsync(entity.EmployeeId, entity.Category, year, days);
            }

            entity.Status = status;
            entity.ReviewedByUserId = reviewerUserId;
            entity.ReviewedAt = DateTime.UtcNow;
            await _leaveRepository.UpdateAsync(entity);
            await _unitOfWork.SaveChangesAsync();

            var reloaded = await _leaveRepository.GetByIdWithDetailsAsync(id);

            var action = status == LeaveRequestStatus.Approved ? "approved" : "rejected";
            var notifyType = status == LeaveRequestStatus.Approved ? NotificationType.LeaveApproved : NotificationType.LeaveRejected;
            var requester = await _userRepository.GetByEmployeeIdAsync(entity.EmployeeId);
            // The title uses the enum name, for example "Leave Request Approved". The message goes
            // to the requester's user when one exists.
            await NotifyAsync($"Leave Request {status}", $"Your {ToDisplayCategory(entity.Category)} leave request has been {action}.", notifyType, entity.Id, "LeaveRequest", requester?.Id);

            var mapped = await MapToDetailDtoAsync(reloaded ?? entity);
            return Result<LeaveRequestDetailDto>.Success(mapped);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating leave request status {Id}", id);
            throw;
        }
    }

    /// <summary>
    /// Any exception from the notification service is logged and swallowed, so callers never fail
    /// because of a notification.
    /// </summary>
    private async Task NotifyAsync(
        string title,
        string message,
        NotificationType type,
        Guid? relatedEntityId = null,
        string? relatedEntityType = null,
        Guid? userId = null)
    {
        try
        {
            await _notificationService.CreateAsync(
                new CreateNotificationDto(userId, title, message, type, null, relatedEntityType, relatedEntityId));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create notification: {Title}", title);
        }
    }

    /// <summary>
    /// Reads r.Employee directly, so the request must arrive with its employee loaded. The balance
    /// figure shown is the whole remaining days for the request's category in the current UTC year.
    /// </summary>
    private async Task<LeaveRequestListDto> MapToListDtoAsync(LeaveRequest r)
    {
        var employee = r.Employee;
        var deptName = employee.Department?.Name ?? "—";
        var job = employee.Position?.Title ?? "—";
        var balanceNumber = await GetRemainingBalanceNumberAsync(employee, r.Category);

        return new LeaveRequestListDto(
            r.Id,
            r.EmployeeId,
            employee.FullName,
            employee.EmployeeCode ?? "",
            job,
            null,
            GetInitials(employee.FirstName, employee.LastName),
            false,
            deptName,
            ToDisplayCategory(r.Category),
            FormatPeriod(r.StartDate, r.EndDate),
            r.StartDate,
            r.EndDate,
            r.BusinessDays,
            $"{balanceNumber} Days",
            r.Status.ToString());
    }

    private async Task<LeaveRequestDetailDto> MapToDetailDtoAsync(LeaveRequest r)
    {
        // Uses the loaded employee if there is one, otherwise fetches it, and throws if neither is
        // available.
        var employee = r.Employee ?? await _employeeRepository.GetWithDetailsAsync(r.EmployeeId)
            ?? throw new InvalidOperationException($"Employee '{r.EmployeeId}' not found for leave request '{r.Id}'.");

        var deptName = employee.Department?.Name ?? "—";
        var job = employee.Position?.Title ?? "—";

        // Leave balance should show entitlement remaining this year.
        var entitled = await GetCategoryEntitlementAsync(employee, r.Category);
        // The cast truncates, so an entitlement of 12.5 shows as 12. An unlimited policy's
        // int.MaxValue fits without overflow.
        var total = (int)entitled;
        // Used days are counted for the current UTC year, not the request's year, and come from
        // approved requests rather than the balance row.
        var used = await SumApprovedDaysForCategoryAsync(employee.Id, r.Category, DateTime.UtcNow.Year);

        return new LeaveRequestDetailDto(
            r.Id,
            r.EmployeeId,
            employee.FullName,
            employee.EmployeeCode ?? "",
            job,
            null,
            GetInitials(employee.FirstName, employee.LastName),
            false,
            deptName,
            ToDisplayCategory(r.Category),
            FormatPeriod(r.StartDate, r.EndDate),
            r.StartDate,
            r.EndDate,
            r.BusinessDays,
            $"{Math.Max(0, total - used)} Days",
            r.Status.ToString(),
            r.Reason,
            used,
            total,
            r.CreatedAt,
            r.ReviewedByUserId,
            r.ReviewedByUser?.Email,
            r.ReviewedAt);
    }

    /// <summary>
    /// Shows only the Annual category. Each figure is truncated to an int, so a Pending of 0.5
    /// shows as 0, and a negative Remaining shows as 0.
    /// </summary>
    private async Task<LeaveBalanceRowDto> BuildBalanceRowAsync(Employee employee, int year)
    {
        var entitled = await GetCategoryEntitlementAsync(employee, LeaveCategory.Annual);
        var balance = await _balanceRepository.GetOrCreateAsync(
            employee.Id,
            LeaveCategory.Annual,
            year,
            entitled);

        var entitledInt = (int)balance.Entitled;
        var usedInt = (int)balance.Used;
        var remainingInt = (int)Math.Max(0, balance.Remaining);
        var carriedInt = (int)balance.CarriedOver;
        var pendingInt = (int)balance.Pending;

        var jobName = employee.Position?.Title ?? "—";
        return new LeaveBalanceRowDto(
            employee.Id,
            employee.FullName,
            jobName,
            null,
            GetInitials(employee.FirstName, employee.LastName),
            false,
            entitledInt,
            usedInt,
            remainingInt,
            carriedInt,
            pendingInt);
    }

    /// <summary>
    /// Prefers the stored balance row. Without one, it uses entitlement minus approved days in the
    /// current UTC year, floored at 0. For example, 25 minus 27 shows 0.
    /// </summary>
    private async Task<int> GetRemainingBalanceNumberAsync(Employee employee, LeaveCategory category)
    {
        var year = DateTime.UtcNow.Year;
        var entitled = await GetCategoryEntitlementAsync(employee, category);
        var balance = await _balanceRepository.GetAsync(employee.Id, category, year);
        if (balance is null)
        {
            var used = await SumApprovedDaysForCategoryAsync(employee.Id, category, year);
            return Math.Max(0, (int)entitled - used);
        }

        return (int)Math.Max(0m, balance.Remaining);
    }

    private async Task<int> SumApprovedDaysForCategoryAsync(Guid employeeId, LeaveCategory category, int year)
    {
        // Requests are matched by the year of their start date, so a range crossing into a new
        // year counts entirely in its start year.
        var approved = await _leaveRepository.FindAsync(x =>
            x.EmployeeId == employeeId &&
            x.Category == category &&
            x.Status == LeaveRequestStatus.Approved &&
            x.StartDate.Year == year);

        return approved.Sum(x => x.BusinessDays);
    }

    /// <summary>
    /// Without a default policy, it returns fixed per-category values, with Annual taken from the
    /// employee when set. An unlimited policy returns int.MaxValue. A minimum-tenure rule returns 0
    /// until the employee qualifies. An accrued policy pro-rates by months since hire. Otherwise it
    /// returns the policy's annual figure.
    /// </summary>
    private async Task<decimal> GetCategoryEntitlementAsync(Employee employee, LeaveCategory category)
    {
        var policy = await _leavePolicyRepository.GetDefaultByCategoryAsync(category);
        if (policy is null)
        {
            return category switch
            {
                LeaveCategory.Annual => employee.AnnualLeaveDays ?? 25,
                LeaveCategory.Sick => 10,
                LeaveCategory.Maternity => 90,
                LeaveCategory.Personal => 5,
                LeaveCategory.Casual => 5,
                LeaveCategory.Unpaid => 30,
                _ => 25
            };
        }

        if (policy.EntitlementType == EntitlementType.Unlimited)
        {
            return int.MaxValue;
        }

        if (policy.MinTenureMonths.HasValue && employee.HireDate.HasValue)
        {
            var startDate = DateOnly.FromDateTime(DateTime.UtcNow);
            // Months are approximated as whole 30-day blocks, so 89 days since hire count as 2
            // months.
            var monthsWorked = (startDate.DayNumber - employee.HireDate.Value.DayNumber) / 30;
            if (monthsWorked < policy.MinTenureMonths.Value)
            {
                return 0;
            }
        }

        // AccrualFrequencyMonths only needs to be present; its value does not enter the
        // calculation.
        if (policy.EntitlementType == EntitlementType.Accrued && policy.AccrualFrequencyMonths.HasValue)
        {
            var monthsSinceHire = employee.HireDate.HasValue
                ? Math.Min(12, (DateOnly.FromDateTime(DateTime.UtcNow).DayNumber - employee.HireDate.Value.DayNumber) / 30)
                : 12;
            // The month count is capped at 12, and 12 is used when there is no hire date. For
            // example, an annual figure of 20 with 7 months gives 20/12*7 = 11.666…, rounded to
            // 11.67.
            return Math.Round((policy.AnnualEntitlement / 12m) * monthsSinceHire, 2);
        }

        return policy.AnnualEntitlement;
    }

    /// <summary>
    /// Category values not listed fall back to "Leave"; the same holds for the calendar key below.
    /// </summary>
    private static string ToDisplayCategory(LeaveCategory category) => category switch
    {
        LeaveCategory.Annual => "Annual Leave",
        LeaveCategory.Sick => "Sick Leave",
        LeaveCategory.Maternity => "Maternity Leave",
        LeaveCategory.Personal => "Personal Leave",
        LeaveCategory.Casual => "Casual Leave",
        LeaveCategory.Unpaid => "Unpaid Leave",
        _ => "Leave"
    };

    private static string CategoryToCalendarKey(LeaveCategory category) => category switch
    {
        LeaveCategory.Annual => "Annual",
        LeaveCategory.Sick => "Sick",
        LeaveCategory.Maternity => "Maternity",
        LeaveCategory.Personal => "Personal",
        LeaveCategory.Casual => "Casual",
        LeaveCategory.Unpaid => "Unpaid",
        _ => "Leave"
    };

    /// <summary>
    /// A single day shows month, day and year. A range within one year shows the year only on the
    /// end date, as "MMM dd - MMM dd, yyyy". A range across years shows both years.
    /// </summary>
    private static string FormatPeriod(DateOnly start, DateOnly end)
    {
        if (start == end)
        {
            return start.ToString("MMM dd, yyyy");
        }

        if (start.Year == end.Year)
        {
            return $"{start:MMM dd} - {end:MMM dd, yyyy}";
        }

        return $"{start:MMM dd, yyyy} - {end:MMM dd, yyyy}";
    }

    private static string GetInitials(string? first, string? last)
    {
        // Takes the first non-space character and upper-cases it; a null or blank name contributes
        // nothing. For example, " ana " and null give "A".
        var a = string.IsNullOrWhiteSpace(first) ? "" : first.Trim()[0].ToString().ToUpperInvariant();
        var b = string.IsNullOrWhiteSpace(last) ? "" : last.Trim()[0].ToString().ToUpperInvariant();
        return a + b;
    }

    internal static decimal GetBalanceCreditDays(LeaveRequest entity) =>
        GetBalanceCreditDays(entity.IsHalfDay, entity.StartDate, entity.EndDate, entity.BusinessDays);

    internal static decimal GetBalanceCreditDays(bool isHalfDay, DateOnly start, DateOnly end, int businessDays)
    {
        // A half-day flag charges 0.5 only on a single-day range. Otherwise the full business-day
        // count is charged, so 3 business days charge 3.
        return isHalfDay && start == end ? 0.5m : businessDays;
    }

    private async Task<int> CountBusinessDaysAsync(DateOnly start, DateOnly end, List<Holiday> holidays)
    {
        var profile = await _companyProfileRepository.GetAsync();
        // With no company profile, an empty business-hours list is passed to the working-day
        // count.
        var hours = profile is null
            ? new List<BusinessHours>()
            : await _companyProfileRepository.GetBusinessHoursAsync(profile.Id);
        return WorkingDayCalendar.CountWorkingDays(
            start,
            end,
            hours,
            holidays.Select(h => h.Date));
    }

    private const string OverlapMessage = "The employee already has a leave request overlapping these dates";

    /// <summary>
    /// A pending or approved request of the employee, other than <paramref name="exceptId"/>,
    /// sharing a day with the range.
    /// </summary>
    private async Task<bool> OverlapsAnotherRequestAsync(Guid employeeId, DateOnly start, DateOnly end, Guid exceptId = default) =>
        (await _leaveRepository.FindAsync(x => x.EmployeeId == employeeId && x.Id != exceptId
            && x.Status != LeaveRequestStatus.Rejected && x.StartDate <= end && x.EndDate >= start)).Count > 0;

    /// <summary>
    /// MaxDate and MinDate clip calendar segments to the month being shown.
    /// </summary>
    private static DateOnly MaxDate(DateOnly a, DateOnly b) => a >= b ? a : b;

    private static DateOnly MinDate(DateOnly a, DateOnly b) => a <= b ? a : b;
}
