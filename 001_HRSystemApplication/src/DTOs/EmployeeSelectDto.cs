/*
 * Holds a compact employee summary whose JobLevel defaults to null.
 */
namespace HRSystem.Application.DTOs;

public record EmployeeSelectDto(
    Guid Id,
    string FullName,
    string EmployeeCode,
    string DepartmentName,
    string? ProfilePictureUrl,
    string? JobLevel = null)
{
    /// <summary>
    /// Replaces the record's generated member listing, so text conversion yields just FullName.
    /// </summary>
    public override string ToString() => FullName;
}
