/*
 * Serves the mobile app's employee requests: a paged list that merges leave, permission and
 * attendance-correction requests, leave-type balances, a leave preview, and creation of the three
 * request types. Leave creation is handed to the leave service, while permissions and corrections
 * are built and stored here with an admin notification. Entitlements come from the default leave
 * policy, or from built-in numbers when no policy exists, and feed the balance repository's
 * GetOrCreateAsync. Each data-changing path ends with one SaveChangesAsync on the unit of work.
 * Unexpected exceptions are logged and rethrown, while validation problems come back as Failure
 * results.
 */
using HRSystem.Application.Common;
using Microsoft.Extensions.Logging;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.DTOs.Requests;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Services
{
    /// <summary>
    /// Validation failures are returned as Result.Failure and never thrown, so callers must check
    /// IsSuccess. Only exceptions from repositories or services escape, after being logged.
    /// </summary>
    public class MobileRequestService : IMobileRequestService
    {
        /// <summary>
        /// Leave creation goes through this service, so leave validation and balance rules live
        /// there and not in this class.
        /// </summary>
        private readonly ILeaveService _leaveService;
        private readonly ILeaveRequestRepository _leaveRequestRepository;
        private readonly IPermissionRequestRepository _permissionRequestRepository;
        private readonly IAttendanceCorrectionRequestRepository _attendanceCorrectionRequestRepository;
        private readonly IAttendanceLogRepository _attendanceLogRepository;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly IEmployeeLeaveBalanceRepository _balanceRepository;
        private readonly ILeavePolicyRepository _leavePolicyRepository;
        private readonly IHolidayRepository _holidayRepository;
        private readonly ICompanyProfileRepository _companyProfileRepository;
        private readonly INotificationService _notificationService;
        private readonly ILogger<MobileRequestService> _logger;
        /// <summary>
        /// Repository calls below only stage work; nothing is persisted until a method reaches its
        /// SaveChangesAsync call, which usually comes just before the success result.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        // Leave types exposed to the mobile leave form, in display order.
        private static readonly LeaveCategory[] MobileLeaveTypes =
        {
            LeaveCategory.Annual,
            LeaveCategory.Sick,
            LeaveCategory.Casual,
            LeaveCategory.Unpaid,
        };

        public MobileRequestService(
            ILeaveService leaveService,
            ILeaveRequestRepository leaveRequestRepository,
            IPermissionRequestRepository permissionRequestRepository,
            IAttendanceCorrectionRequestRepository attendanceCorrectionRequestRepository,
            IAttendanceLogRepository attendanceLogRepository,
            IEmployeeRepository employeeRepository,
            IEmployeeLeaveBalanceRepository balanceRepository,
            ILeavePolicyRepository leavePolicyRepository,
            IHolidayRepository holidayRepository,
            ICompanyProfileRepository companyProfileRepository,
            INotificationService notificationService,
            ILogger<MobileRequestService> logger,
            IUnitOfWork unitOfWork)
        {
            _leaveService = leaveService;
            _leaveRequestRepository = leaveRequestRepository;
            _permissionRequestRepository = permissionRequestRepository;
            _attendanceCorrectionRequestRepository = attendanceCorrectionRequestRepository;
            _attendanceLogRepository = attendanceLogRepository;
            _employeeRepository = employeeRepository;
            _balanceRepository = balanceRepository;
            _leavePolicyRepository = leavePolicyRepository;
            _holidayRepository = holidayRepository;
            _companyProfileRepository = companyProfileRepository;
            _notificationService = notificationService;
            _logger = logger;
            _unitOfWork = unitOfWork;
        }

        // ---------------------------------------------------------------
        // My Requests (unified list)
        // ---------------------------------------------------------------

        public async Task<Result<PagedResult<MobileRequestListItemDto>>> GetMyRequestsAsync(
            Guid employeeId,
            MobileRequestFilterDto filter)
        {
            // The employee check comes first, so an unknown ID returns a Failure instead of an
            // empty page.
            _logger.LogInformation("Getting mobile requests for employee {EmployeeId}", employeeId);

            if (employeeId == Guid.Empty)
            {
                return Result<PagedResult<MobileRequestListItemDto>>.Failure("Employee ID cannot be empty");
            }

            try
            {
                var employee = await _employeeRepository.GetByIdAsync(employeeId);
                if (employee == null)
                {
                    return Result<PagedResult<MobileRequestListItemDto>>.Failure($"Employee with ID '{employeeId}' not found");
                }

                // Out-of-range paging values are replaced, not rejected: page 0 becomes 1, and a
                // page size of 0 or 150 becomes 20.
                var page = filter.Page < 1 ? 1 : filter.Page;
                var pageSize = filter.PageSize is < 1 or > 100 ? 20 : filter.PageSize;

                var items = new List<MobileRequestListItemDto>();

                // A null RequestType means all three kinds are loaded. The same Status filter is
                // passed to each repository, so one status value filters every kind.
                if (filter.RequestType is null or MobileRequestType.Leave)
                {
                    var leaves = await _leaveRequestRepository.GetByEmployeeAsync(employeeId, filter.Status);
                    items.AddRange(leaves.Select(MapLeave));
                }

                if (filter.RequestType is null or MobileRequestType.Permission)
                {
                    var permissions = await _permissionRequestRepository.GetByEmployeeAsync(employeeId, filter.Status);
                    items.AddRange(permissions.Select(MapPermission));
                }

                if (filter.RequestType is null or MobileRequestType.AttendanceCorrection)
                {
                    var corrections = await _attendanceCorrectionRequestRepository.GetByEmployeeAsync(employeeId, filter.Status);
                    items.AddRange(corrections.Select(MapCorrection));
                }

                // Paging is done in memory after the merge, because the three sources can't be
                // paged together. For example, page 3 with size 20 skips 40 rows of the combined
                // list, sorted newest first by creation time.
                var ordered = items.OrderByDescending(i => i.RequestedOn).ToList();
                // Total counts every merged item before Skip/Take, so the client can work out the
                // number of pages.
                var total = ordered.Count;
                var pageItems = ordered.Skip((page - 1) * pageSize).Take(pageSize).ToList();

                await _unitOfWork.SaveChangesAsync();
                return Result<PagedResult<MobileRequestListItemDto>>.Success(
                    new PagedResult<MobileRequestListItemDto>(pageItems, total, page, pageSize));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting mobile requests for employee {EmployeeId}", employeeId);
                throw;
            }
        }

        // ---------------------------------------------------------------
        // Create Leave
        // ---------------------------------------------------------------

        public async Task<Result<List<MobileLeaveTypeOptionDto>>> GetLeaveTypesAsync(Guid employeeId)
        {
            _logger.LogInformation("Getting leave types for employee {EmployeeId}", employeeId);

            if (employeeId == Guid.Empty)
            {
                return Result<List<MobileLeaveTypeOptionDto>>.Failure("Employee ID cannot be empty");
            }

            try
            {
                var employee = await _employeeRepository.GetWithDetailsAsync(employeeId);
                if (employee == null)
                {
                    return Result<List<MobileLeaveTypeOptionDto>>.Failure($"Employee with ID '{employeeId}' not found");
                }

                // Balances are read for the current UTC calendar year, so around New Year the year
                // can differ from the user's local year.
                var year = DateTime.UtcNow.Year;
                var options = new List<MobileLeaveTypeOptionDto>();

                // The loop follows MobileLeaveTypes, so the options come back in that fixed order
                // with one entry per listed category.
                foreach (var category in MobileLeaveTypes)
                {
                    var entitlement = await GetCategoryEntitlementAsync(employee, category);
                    var balance = await _balanceRepository.GetOrCreateAsync(employeeId, category, year, entitlement);

                    // The total shown is Entitled plus CarriedOver. Remaining, Used and Pending
                    // are passed straight from the balance row.
                    options.Add(new MobileLeaveTypeOptionDto(
                        category,
                        ToDisplayCategory(category),
                        balance.Remaining,
                        balance.Entitled + balance.CarriedOver,
                        balance.Used,
                        balance.Pending));
                }

                // This save commits whatever the calls above staged, which can include new balance
                // rows. If a parallel request inserted the same row first, that error is logged
                // and the already-built options are still returned.
                try
                {
                    await _unitOfWork.SaveChangesAsync();
                }
                catch (Exception ex) when (LeaveBalanceConcurrency.IsConcurrentCreate(ex))
                {
                    // Parallel mobile reads can race on the first balance insert; the row exists now.
                    _logger.LogWarning(ex, "Concurrent leave balance create ignored for employee {EmployeeId}", employeeId);
                }

                return Result<List<MobileLeaveTypeOptionDto>>.Success(options);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting leave types for employee {EmployeeId}", employeeId);
                throw;
            }
        }

        public async Task<Result<MobileLeaveBalancePreviewDto>> PreviewLeaveAsync(
            Guid employeeId,
            LeaveCategory category,
            DateOnly startDate,
            DateOnly endDate)
        {
            if (employeeId == Guid.Empty)
            {
                return Result<MobileLeaveBalancePreviewDto>.Failure("Employee ID cannot be empty");
            }

            // A single-day range (start equal to end) is allowed. Only reversed ranges are
            // rejected.
            if (endDate < startDate)
            {
                return Result<MobileLeaveBalancePreviewDto>.Failure("End date cannot be before start date");
            }

            try
            {
                var employee = await _employeeRepository.GetWithDetailsAsync(employeeId);
                if (employee == null)
                {
                    return Result<MobileLeaveBalancePreviewDto>.Failure($"Employee with ID '{employeeId}' not found");
                }

                var holidays = await _holidayRepository.GetByDateRangeAsync(startDate, endDate);
                // Holidays are loaded for the exact range and passed in, so the count leaves out
                // both holidays and the company's non-working days.
                var totalDays = await CountBusinessDaysAsync(startDate, endDate, holidays);
                if (totalDays <= 0)
                {
                    return Result<MobileLeaveBalancePreviewDto>.Failure("No business days in the selected range");
                }

                var entitlement = await GetCategoryEntitlementAsync(employee, category);
                // The balance is taken from the start date's year, so a range that crosses New
                // Year is charged entirely against the earlier year.
                var balance = await _balanceRepository.GetOrCreateAsync(
                    employeeId, category, startDate.Year, entitlement);

                // For example, 5 days remaining and a 7-business-day range give -2, which makes
                // HasSufficientBalance false. The preview doesn't change the balance.
                var after = balance.Remaining - totalDays;
                try
                {
                    await _unitOfWork.SaveChangesAsync();
                }
                catch (Exception ex) when (LeaveBalanceConcurrency.IsConcurrentCreate(ex))
                {
                    // Parallel mobile reads can race on the first balance insert; the row exists now.
                    _logger.LogWarning(ex, "Concurrent leave balance create ignored for employee {EmployeeId}", employeeId);
                }

                return Result<MobileLeaveBalancePreviewDto>.Success(new MobileLeaveBalancePreviewDto(
                    category,
                    ToDisplayCategory(category),
                    startDate,
                    endDate,
                    totalDays,
                    balance.Remaining,
                    after,
                    HasSufficientBalance: after >= 0));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error previewing leave for employee {EmployeeId}", employeeId);
                throw;
            }
        }

        public async Task<Result<MobileRequestSubmitResultDto>> CreateLeaveAsync(
            Guid employeeId,
            CreateMobileLeaveRequestDto dto)
        {
            _logger.LogInformation("Creating mobile leave request for employee {EmployeeId}", employeeId);

            // Mobile leave is always a full-day request. The employee ID isn't checked here, so
            // that validation is left to the leave service.
            var leaveDto = new CreateLeaveRequestDto(
                EmployeeId: employeeId,
                StartDate: dto.StartDate,
                EndDate: dto.EndDate,
                Category: dto.LeaveType,
                Reason: dto.Reason,
                IsHalfDay: false);

            var result = await _leaveService.CreateRequestAsync(leaveDto);
            // The leave service's error text is passed through. A default message is used only
            // when it gives none, or when it reports success with no data.
            if (!result.IsSuccess || result.Data == null)
            {
                return Result<MobileRequestSubmitResultDto>.Failure(result.Error ?? "Failed to create leave request");
            }

            // Attach the uploaded mobile document
            if (dto.AttachmentDocumentId is { } attachmentId)
            {
                // The attachment is set after creation by reloading the new request by ID. If that
                // lookup returns null, the attachment is dropped without an error.
                var leaveEntity = await _leaveRequestRepository.GetByIdAsync(result.Data.Id);
                if (leaveEntity != null)
                {
                    leaveEntity.AttachmentDocumentId = attachmentId;
                    await _leaveRequestRepository.UpdateAsync(leaveEntity);
                }
            }

            var detail = result.Data;
            // The service returns the status as text. Text that doesn't parse is shown as Pending
            // in the enum while StatusName keeps the original text.
            var statusEnum = Enum.TryParse<LeaveRequestStatus>(detail.Status, out var parsed) ? parsed : LeaveRequestStatus.Pending;

            // There is no try/catch in this method, so exceptions from the save or the repository
            // reach the caller without the error log the other methods write.
            await _unitOfWork.SaveChangesAsync();
            return Result<MobileRequestSubmitResultDto>.Success(new MobileRequestSubmitResultDto(
                Id: detail.Id,
                RequestType: MobileRequestType.Leave,
                RequestTypeName: "Leave",
                Title: detail.LeaveType,
                PeriodDisplay: detail.Period,
                DurationDisplay: $"{detail.Days} Days",
                Status: statusEnum,
                StatusName: detail.Status));
        }

        // ---------------------------------------------------------------
        // Create Permission
        // ---------------------------------------------------------------

        public async Task<Result<MobileRequestSubmitResultDto>> CreatePermissionAsync(
            Guid employeeId,
            CreateMobilePermissionRequestDto dto)
        {
            _logger.LogInformation("Creating permission request for employee {EmployeeId}", employeeId);

            if (employeeId == Guid.Empty)
            {
                return Result<MobileRequestSubmitResultDto>.Failure("Employee ID cannot be empty");
            }

            // Zero-length and overnight windows are rejected. For example, 22:00 to 01:00 fails
            // because ToTime is not after FromTime.
            if (dto.ToTime <= dto.FromTime)
            {
                return Result<MobileRequestSubmitResultDto>.Failure("To time must be after From time");
            }

            // Only the future is limited, to 365 days past today in UTC. Past dates are accepted.
            if (dto.Date > DateOnly.FromDateTime(DateTime.UtcNow.AddDays(365)))
            {
                return Result<MobileRequestSubmitResultDto>.Failure("Permission date is too far in the future");
            }

            try
            {
                var employee = await _employeeRepository.GetByIdAsync(employeeId);
                if (employee == null)
                {
                    return Result<MobileRequestSubmitResultDto>.Failure($"Employee with ID '{employeeId}' not found");
                }

                // Inactive employees are rejected after the lookup, so an unknown ID and an
                // inactive one give different error messages.
                if (!employee.IsActive)
                {
                    return Result<MobileRequestSubmitResultDto>.Failure("Cannot create requests for inactive employees");
                }

                var entity = new PermissionRequest
                {
                    EmployeeId = employeeId,
                    Date = dto.Date,
                    FromTime = dto.FromTime,
                    ToTime = dto.ToTime,
                    Reason = dto.Reason,
                    Status = LeaveRequestStatus.Pending
                };

                var saved = await _permissionRequestRepository.AddAsync(entity);

                // The notification has no target user and points back to the new request through
                // RelatedEntityType and RelatedEntityId.
                await _notificationService.CreateAsync(new CreateNotificationDto(
                    UserId: null,
                    Title: "Permission Request Submitted",
                    Message: $"{employee.FullName} requested permission on {dto.Date:dd MMM yyyy}.",
                    Type: NotificationType.RequestPending,
                    RelatedEntityType: "PermissionRequest",
                    RelatedEntityId: saved.Id));

                // Durations of one hour or more show as hours, such as "1.5 Hours". Shorter ones
                // are cut down to whole minutes, so 0.755 hours shows as "45 Minutes". Unlike the
                // list view, there is no "Half Days" case here.
                var durationHours = saved.DurationHours;
                var durationDisplay = durationHours >= 1
                    ? $"{durationHours:0.##} Hours"
                    : $"{(int)(durationHours * 60)} Minutes";

                await _unitOfWork.SaveChangesAsync();
                return Result<MobileRequestSubmitResultDto>.Success(new MobileRequestSubmitResultDto(
                    Id: saved.Id,
                    RequestType: MobileRequestType.Permission,
                    RequestTypeName: "Permission",
                    Title: "Permission",
                    PeriodDisplay: $"{FormatDate(dto.Date)} ({FormatTime(dto.FromTime)} - {FormatTime(dto.ToTime)})",
                    DurationDisplay: durationDisplay,
                    Status: saved.Status,
                    StatusName: saved.Status.ToString()));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating permission request for employee {EmployeeId}", employeeId);
                throw;
            }
        }

        // ---------------------------------------------------------------
        // Create Attendance Correction
        // ---------------------------------------------------------------

        public async Task<Result<MobileRequestSubmitResultDto>> CreateAttendanceCorrectionAsync(
            Guid employeeId,
            CreateMobileAttendanceCorrectionDto dto)
        {
            _logger.LogInformation("Creating attendance correction for employee {EmployeeId}", employeeId);

            if (employeeId == Guid.Empty)
            {
                return Result<MobileRequestSubmitResultDto>.Failure("Employee ID cannot be empty");
            }

            // A correction may fix only one side. The check-out order rule below applies only when
            // both times are given.
            if (dto.CheckInTime == null && dto.CheckOutTime == null)
            {
                return Result<MobileRequestSubmitResultDto>.Failure("At least one of check-in or check-out time is required");
            }

            if (dto.CheckInTime != null && dto.CheckOutTime != null && dto.CheckOutTime <= dto.CheckInTime)
            {
                return Result<MobileRequestSubmitResultDto>.Failure("Check-out time must be after check-in time");
            }

            // Today counts as allowed. "Today" is the UTC date, not the employee's local date.
            if (dto.Date > DateOnly.FromDateTime(DateTime.UtcNow))
            {
                return Result<MobileRequestSubmitResultDto>.Failure("Correction date cannot be in the future");
            }

            try
            {
                var employee = await _employeeRepository.GetByIdAsync(employeeId);
                if (employee == null)
                {
                    return Result<MobileRequestSubmitResultDto>.Failure($"Employee with ID '{employeeId}' not found");
                }

                if (!employee.IsActive)
                {
                    return Result<MobileRequestSubmitResultDto>.Failure("Cannot create requests for inactive employees");
                }

                // Only one pending correction is allowed per employee per date. A new one can be
                // filed after the earlier one leaves Pending.
                if (await _attendanceCorrectionRequestRepository.HasPendingForDateAsync(employeeId, dto.Date))
                {
                    return Result<MobileRequestSubmitResultDto>.Failure("A pending attendance correction already exists for this date");
                }

                // The correction links to that day's attendance log when one exists. With no log
                // it is still created, with a null AttendanceLogId.
                var attendanceLog = await _attendanceLogRepository.GetByEmployeeAndDateAsync(employeeId, dto.Date);

                var entity = new AttendanceCorrectionRequest
                {
                    EmployeeId = employeeId,
                    Date = dto.Date,
                    CheckInTime = dto.CheckInTime,
                    CheckOutTime = dto.CheckOutTime,
                    Reason = dto.Reason,
                    Status = LeaveRequestStatus.Pending,
                    AttendanceLogId = attendanceLog?.Id
                };

                var saved = await _attendanceCorrectionRequestRepository.AddAsync(entity);

                await _notificationService.CreateAsync(new CreateNotificationDto(
                    UserId: null,
                    Title: "Attendance Correction Submitted",
                    Message: $"{employee.FullName} requested an attendance correction for {dto.Date:dd MMM yyyy}.",
                    Type: NotificationType.RequestPending,
                    RelatedEntityType: "AttendanceCorrectionRequest",
                    RelatedEntityId: saved.Id));

                // Here StatusName is the fixed text "Pending Approval", while the list view shows
                // Status.ToString() for the same request.
                await _unitOfWork.SaveChangesAsync();
                return Result<MobileRequestSubmitResultDto>.Success(new MobileRequestSubmitResultDto(
                    Id: saved.Id,
                    RequestType: MobileRequestType.AttendanceCorrection,
                    RequestTypeName: "Attendance",
                    Title: "Attendance Correction",
                    PeriodDisplay: FormatDate(dto.Date),
                    DurationDisplay: FormatTimeRange(dto.CheckInTime, dto.CheckOutTime),
                    Status: saved.Status,
                    StatusName: "Pending Approval"));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating attendance correction for employee {EmployeeId}", employeeId);
                throw;
            }
        }

        // ---------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------

        private static MobileRequestListItemDto MapLeave(LeaveRequest r) => new(
            r.Id,
            MobileRequestType.Leave,
            "Leave",
            ToDisplayCategory(r.Category),
            r.Status,
            r.Status.ToString(),
            $"{r.BusinessDays} Days",
            FormatPeriod(r.StartDate, r.EndDate),
            r.CreatedAt,
            $"Requested on {r.CreatedAt:dd MMM yyyy}");

        /// <summary>
        /// The list view maps permission durations into three bands, checked in order.
        /// </summary>
        private static MobileRequestListItemDto MapPermission(PermissionRequest r)
        {
            var hours = r.DurationHours;
            string duration;
            // Both ends are inclusive, so anything from 4 to 5 hours, such as 4.5, shows as "Half
            // Days" and not as hours.
            if (hours >= 4 && hours <= 5)
            {
                duration = "Half Days";
            }
            else if (hours >= 1)
            {
                // The "0.##" format drops trailing zeros, so 2.0 shows "2 Hours" and 3.25 shows
                // "3.25 Hours".
                duration = $"{hours:0.##} Hours";
            }
            else
            {
                // Times under an hour are cut down to whole minutes, so 0.5 hours shows "30
                // Minutes".
                duration = $"{(int)(hours * 60)} Minutes";
            }

            return new(
                r.Id,
                MobileRequestType.Permission,
                "Permission",
                "Permission",
                r.Status,
                r.Status.ToString(),
                duration,
                $"{FormatDate(r.Date)} ({FormatTime(r.FromTime)} - {FormatTime(r.ToTime)})",
                r.CreatedAt,
                $"Requested on {r.CreatedAt:dd MMM yyyy}");
        }

        /// <summary>
        /// When one correction time is missing, the duration column shows a placeholder for that
        /// side instead of a length of time.
        /// </summary>
        private static MobileRequestListItemDto MapCorrection(AttendanceCorrectionRequest r) => new(
            r.Id,
            MobileRequestType.AttendanceCorrection,
            "Attendance",
            "Attendance Correction",
            r.Status,
            r.Status.ToString(),
            FormatTimeRange(r.CheckInTime, r.CheckOutTime),
            FormatDate(r.Date),
            r.CreatedAt,
            $"Requested on {r.CreatedAt:dd MMM yyyy}");

        /// <summary>
        /// Works out the yearly entitlement that GetOrCreateAsync receives when it needs one. The
        /// order matters: missing policy, then unlimited, then tenure, then accrual, and the first
        /// match returns.
        /// </summary>
        private async Task<decimal> GetCategoryEntitlementAsync(Employee employee, LeaveCategory category)
        {
            var policy = await _leavePolicyRepository.GetDefaultByCategoryAsync(category);
            if (policy == null)
            {
                // No configured policy: use built-in defaults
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
                // Unlimited is shown as int.MaxValue, so the balance arithmetic still works
                // without a special case.
                return int.MaxValue;
            }

            // Respect policy minimum service months (best-effort on hire date)
            if (policy.MinTenureMonths != null && employee.HireDate != null)
            {
                // A month is counted as 30 days with integer division. For example, hired 100 days
                // ago gives 3 months, and with a 6-month minimum the entitlement is 0. Without a
                // hire date the tenure check is skipped.
                var months = (DateOnly.FromDateTime(DateTime.UtcNow).DayNumber - employee.HireDate.Value.DayNumber) / 30;
                if (months < policy.MinTenureMonths.Value)
                {
                    return 0m;
                }
            }

            // Prorate for accrual-frequency policies (e.g. monthly accrual)
            if (policy.EntitlementType == EntitlementType.Accrual && policy.AccrualFrequencyMonths != null)
            {
                // The months are counted from the hire date and capped at 12, not counted from the
                // start of the current year. With no hire date, the full 12 months are used.
                var monthsOfYear = employee.HireDate != null
                    ? Math.Min(12, (DateOnly.FromDateTime(DateTime.UtcNow).DayNumber - employee.HireDate.Value.DayNumber) / 30)
                    : 12;
                // For example, an AnnualEntitlement of 24 and 7 months gives 24 / 12 × 7 = 14.00.
                // Someone with 12 or more months gets the full 24.
                return Math.Round((policy.AnnualEntitlement / 12m) * monthsOfYear, 2);
            }

            return policy.AnnualEntitlement;
        }

        /// <summary>
        /// Categories not listed here fall back to the generic "Leave".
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

        private async Task<int> CountBusinessDaysAsync(
            DateOnly start,
            DateOnly end,
            List<Holiday> holidays)
        {
            // If the profile lookup returns null, an empty business-hours list is passed on, and
            // WorkingDayCalendar decides what that means.
            var pattern = await _companyProfileRepository.GetAsync();
            var businessHours = pattern != null
                ? await _companyProfileRepository.GetBusinessHoursAsync(pattern.Id)
                : new List<BusinessHours>();

            // Holidays are reduced to their dates before being passed in, so any other holiday
            // data plays no part in the count.
            return WorkingDayCalendar.CountWorkingDays(
                start,
                end,
                businessHours,
                holidays.Select(h => h.Date));
        }

        /// <summary>
        /// A single-day leave shows one date. Longer ones show "dd MMM yyyy -&gt; dd MMM yyyy".
        /// </summary>
        private static string FormatPeriod(DateOnly start, DateOnly end) =>
            start == end ? FormatDate(start) : $"{FormatDate(start)} -> {FormatDate(end)}";

        /// <summary>
        /// The month abbreviation comes from the current thread culture, so the text can differ by
        /// server locale.
        /// </summary>
        private static string FormatDate(DateOnly date) => date.ToString("dd MMM yyyy");

        /// <summary>
        /// The TimeSpan is added to today's midnight to get 12-hour clock text. For example, 13:30
        /// becomes "01:30 PM" in a culture that uses AM/PM markers. A span of 24 hours or more
        /// wraps into the next day.
        /// </summary>
        private static string FormatTime(TimeSpan time) => DateTime.Today.Add(time).ToString("hh:mm tt");

        private static string FormatTimeRange(TimeSpan? from, TimeSpan? to)
        {
            // A missing side shows "-- : --". For example, a check-in of 09:00 alone gives "09:00
            // AM - -- : --".
            var fromStr = from != null ? FormatTime(from.Value) : "-- : --";
            var toStr = to != null ? FormatTime(to.Value) : "-- : --";
            return $"{fromStr} - {toStr}";
        }
    }
}
