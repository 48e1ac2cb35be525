/*
 * Builds HR dashboard data by reading counts and lists from several repositories and reshaping
 * them into DTOs wrapped in a Result. GetOverviewAsync awaits each repository call in turn, then
 * maps department ids to names and turns enum-keyed counts into string-keyed dictionaries.
 * GetEmployeeTrendsAsync loads every employee once and counts hires and terminations per calendar
 * month in memory. Both methods build only success results, so any exception from a repository
 * reaches the caller.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class DashboardService : IDashboardService
{
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IDepartmentRepository _departmentRepository;
    private readonly IPositionRepository _positionRepository;
    private readonly IEventRepository _eventRepository;
    private readonly IPolicyRepository _policyRepository;
    private readonly IHolidayRepository _holidayRepository;
    private readonly IAuditLogRepository _auditLogRepository;
    private readonly ILogger<DashboardService> _logger;
    private readonly IUnitOfWork _unitOfWork;

    public DashboardService(
        IEmployeeRepository employeeRepository,
        IDepartmentRepository departmentRepository,
        IPositionRepository positionRepository,
        IEventRepository eventRepository,
        IPolicyRepository policyRepository,
        IHolidayRepository holidayRepository,
        IAuditLogRepository auditLogRepository,
        ILogger<DashboardService> logger,
        IUnitOfWork unitOfWork)
    {
        _employeeRepository = employeeRepository;
        _departmentRepository = departmentRepository;
        _positionRepository = positionRepository;
        _eventRepository = eventRepository;
        _policyRepository = policyRepository;
        _holidayRepository = holidayRepository;
        _auditLogRepository = auditLogRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    public async Task<Result<DashboardOverviewDto>> GetOverviewAsync()
    {
        _logger.LogInformation("Getting dashboard overview");

        var countByStatus = await _employeeRepository.GetCountByStatusAsync();
        var countByDepartment = await _employeeRepository.GetCountByDepartmentAsync();
        var countByEmploymentType = await _employeeRepository.GetCountByEmploymentTypeAsync();

        var departments = await _departmentRepository.GetAllAsync();
        // ToDictionary throws if two departments share an Id, so department ids are expected to be
        // unique.
        var deptLookup = departments.ToDictionary(d => d.Id, d => d.Name);

        // A department id in the employee counts that has no loaded department is keyed by the
        // name "Unknown".
        var employeesByDepartment = countByDepartment.ToDictionary(
            kvp => deptLookup.GetValueOrDefault(kvp.Key, "Unknown"),
            kvp => kvp.Value);

        // Keys become the enum member names, so a count stored under EmploymentStatus.Active
        // appears under the key "Active".
        var employeesByStatus = countByStatus.ToDictionary(
            kvp => kvp.Key.ToString(),
            kvp => kvp.Value);

        var employeesByType = countByEmploymentType.ToDictionary(
            kvp => kvp.Key.ToString(),
            kvp => kvp.Value);

        // The total sums every status, including terminated employees. For example, Active 40,
        // Probation 5, OnLeave 3 and Terminated 2 give a total of 50 and an active count of 45,
        // because probation counts as active.
        var totalEmployees = countByStatus.Values.Sum();
        var activeEmployees = countByStatus.GetValueOrDefault(Domain.Enums.EmploymentStatus.Active, 0) +
                              countByStatus.GetValueOrDefault(Domain.Enums.EmploymentStatus.Probation, 0);
        var onLeaveEmployees = countByStatus.GetValueOrDefault(Domain.Enums.EmploymentStatus.OnLeave, 0);
        var terminatedEmployees = countByStatus.GetValueOrDefault(Domain.Enums.EmploymentStatus.Terminated, 0);

        var totalDepartments = departments.Count;
        var positions = await _positionRepository.GetAllAsync();
        var totalPositions = positions.Count;
        // Whether a position counts as open is decided per position by
        // PositionStaffing.IsOpenVacancy.
        var openPositions = positions.Count(PositionStaffing.IsOpenVacancy);

        // UpcomingEventsCount is taken from this list's length, so it counts only the events the
        // repository returns for the argument 5.
        var upcomingEvents = await _eventRepository.GetUpcomingAsync(5);
        var upcomingEventDtos = upcomingEvents.Select(e => new UpcomingEventDto(
            e.Id, e.Title, e.StartDate, e.EndDate, e.Type.ToString(), e.Color)).ToList();

        var activePolicies = await _policyRepository.GetActiveAsync();
        var activePoliciesCount = activePolicies.Count;

        var upcomingHolidays = await _holidayRepository.GetUpcomingAsync(5);
        var upcomingHolidayDtos = upcomingHolidays.Select(h => new UpcomingHolidayDto(
            h.Id, h.Name, h.Date, h.Type.ToString(), h.IsPaid)).ToList();

        var recentActivity = await _auditLogRepository.GetRecentAsync(10);
        var recentActivityDtos = recentActivity.Select(a => new RecentActivityDto(
            a.Id, a.Action, a.Entity, a.EntityId?.ToString(), a.Details, a.Timestamp, a.User?.Email)).ToList();

        var overview = new DashboardOverviewDto(
            TotalEmployees: totalEmployees,
            ActiveEmployees: activeEmployees,
            OnLeaveEmployees: onLeaveEmployees,
            TerminatedEmployees: terminatedEmployees,
            TotalDepartments: totalDepartments,
            TotalPositions: totalPositions,
            OpenPositions: openPositions,
            UpcomingEventsCount: upcomingEventDtos.Count,
            ActivePoliciesCount: activePoliciesCount,
            EmployeesByDepartment: employeesByDepartment,
            EmployeesByStatus: employeesByStatus,
            EmployeesByEmploymentType: employeesByType,
            UpcomingEvents: upcomingEventDtos,
            RecentActivities: recentActivityDtos,
            UpcomingHolidays: upcomingHolidayDtos);

        return Result<DashboardOverviewDto>.Success(overview);
    }

    public async Task<Result<List<EmployeeTrendDto>>> GetEmployeeTrendsAsync(int months = 12)
    {
        _logger.LogInformation("Getting employee trends for {Months} months", months);

        var allEmployees = await _employeeRepository.GetAllAsync();

        var trends = new List<EmployeeTrendDto>();

        // Counting i down to zero lists months oldest first and ends with the current month. For
        // months = 3, i runs 2, 1, 0. A months value of zero or less returns an empty list.
        for (int i = months - 1; i >= 0; i--)
        {
            // Only the year and month of this date are used, so the day that AddMonths lands on
            // does not matter.
            var monthDate = DateTime.UtcNow.AddMonths(-i);
            var monthKey = monthDate.ToString("yyyy-MM");
            var monthStart = new DateOnly(monthDate.Year, monthDate.Month, 1);
            // monthEnd is the month's last day, and both bounds are compared inclusively, so a
            // hire on the first or last day is counted.
            var monthEnd = monthStart.AddMonths(1).AddDays(-1);

            // Employees with no HireDate are left out of the hire count, and those with no
            // TerminationDate are left out of the termination count.
            var hired = allEmployees.Count(e => e.HireDate.HasValue &&
                                                e.HireDate.Value >= monthStart &&
                                                e.HireDate.Value <= monthEnd);

            var terminated = allEmployees.Count(e => e.TerminationDate.HasValue &&
                                                      e.TerminationDate.Value >= monthStart &&
                                                      e.TerminationDate.Value <= monthEnd);

            // Four hires and one termination in a month give a net change of 3, and the result can
            // be negative.
            var netChange = hired - terminated;

            trends.Add(new EmployeeTrendDto(monthKey, hired, terminated, netChange));
        }

        return Result<List<EmployeeTrendDto>>.Success(trends);
    }
}
