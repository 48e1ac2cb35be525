namespace HRSystem.Client.Models;

/// <summary>
/// Display row for leave inbox (Pending / History). Not a domain entity.
/// </summary>
public record LeaveRequestRecord(
    Guid Id,
    string Name,
    string EmployeeId,
    string JobTitle,
    string PhotoPath,
    string Initials,
    bool HasPhoto,
    string Department,
    string LeaveType,
    string Period,
    int Days,
    string RemainingBalance,
    string Status);
