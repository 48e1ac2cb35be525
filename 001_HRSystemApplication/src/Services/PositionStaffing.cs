using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Services;

/// <summary>
/// Counts employees holding an organizational position.
/// UserOnly and terminated records do not occupy a vacancy.
/// </summary>
public static class PositionStaffing
{
    /// <summary>
    /// Every status except UserOnly and Terminated counts.
    /// </summary>
    public static bool CountsTowardAssignment(Employee employee) =>
        employee.EmploymentStatus is not EmploymentStatus.UserOnly and not EmploymentStatus.Terminated;

    public static int CountAssignedEmployees(Position position) =>
        position.Employees.Count(CountsTowardAssignment);

    /// <summary>
    /// An inactive position is never an open vacancy, even with nobody in it.
    /// </summary>
    public static bool IsOpenVacancy(Position position) =>
        position.IsActive && CountAssignedEmployees(position) == 0;
}
