/*
 * Positional record holding an employee's id, display text, name and code.
 */
namespace HRSystem.Client.ViewModels.Pages.Attendance;

public record LogEmployeeSuggestion(
    Guid Id,
    string DisplayText,
    string FullName,
    string EmployeeCode);
