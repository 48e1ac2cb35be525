/*
 * Immutable record of one leave action, who performed it, and when.
 */
namespace HRSystem.Client.Models;

/// <summary>
/// DateTime here is a string, not a System.DateTime value.
/// </summary>
public record LeaveHistoryRecord(
    Guid Id,
    string Name,
    string EmployeeId,
    string PhotoPath,
    string Initials,
    bool HasPhoto,
    string LeaveType,
    string Action,
    string PerformedBy,
    string DateTime);
