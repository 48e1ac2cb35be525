using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Document;
using HRSystem.Application.DTOs.Employee;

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
