/*
 * Dashboard summary that combines employee, department, position, event and policy counts with
 * breakdowns and lists of upcoming or recent items.
 */
namespace HRSystem.Application.DTOs;

/// <summary>
/// Each of the three breakdown dictionaries maps a string key to an employee count.
/// </summary>
public record DashboardOverviewDto(
    int TotalEmployees,
    int ActiveEmployees,
    int OnLeaveEmployees,
    int TerminatedEmployees,
    int TotalDepartments,
    int TotalPositions,
    int OpenPositions,
    int UpcomingEventsCount,
    int ActivePoliciesCount,
    Dictionary<string, int> EmployeesByDepartment,
    Dictionary<string, int> EmployeesByStatus,
    Dictionary<string, int> EmployeesByEmploymentType,
    List<UpcomingEventDto> UpcomingEvents,
    List<RecentActivityDto> RecentActivities,
    List<UpcomingHolidayDto> UpcomingHolidays);
