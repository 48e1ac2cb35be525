using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

public record DocumentDto(
    Guid Id,
    string Name,
    string? Description,
    string FileName,
    string ContentType,
    long FileSize,
    string FileUrl,
    DocumentCategory Category,
    string CategoryName,
    DocumentStatus Status,
    string StatusName,
    Guid? EmployeeId,
    string? EmployeeName,
    DateOnly? ExpiryDate,
    bool IsActive,
    DateTime CreatedAt,
    string? CreatedBy,
    DateTime? UpdatedAt)
{
    /// <summary>
    /// For example "report.final.pdf" gives "PDF", as only the last extension is kept; a blank or
    /// whitespace name gives the dash.
    /// </summary>
    public string FileExtension => !string.IsNullOrWhiteSpace(FileName)
        ? Path.GetExtension(FileName).TrimStart('.').ToUpperInvariant()
        : "—";
}
