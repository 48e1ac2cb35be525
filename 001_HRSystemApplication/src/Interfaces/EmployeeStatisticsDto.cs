using HRSystem.Application.Common;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Aggregate, read-only statistics about the employee population. Counts of total
/// employees plus breakdowns by status, department and employment type.
/// </summary>
public record EmployeeStatisticsDto(
    int TotalEmployees,
    int ActiveEmployees,
    int OnLeaveEmployees,
    int TerminatedEmployees,
    Dictionary<string, int> ByDepartment,
    Dictionary<string, int> ByStatus,
    Dictionary<string, int> ByEmploymentType);
