/*
 * Records that carry document data between layers: a full read view, a lighter list view without
 * description and audit fields, and input shapes for create, full update and status-only update.
 * Both read views compute a display extension from FileName.
 */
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
    /// The extension is taken after the last dot, so "report.final.pdf" gives "PDF". A name with no
    /// dot gives an empty string, while a null or blank name gives the dash.
    /// </summary>
    public string FileExtension => !string.IsNullOrWhiteSpace(FileName)
        ? Path.GetExtension(FileName).TrimStart('.').ToUpperInvariant()
        : "—";
}

public record DocumentListDto(
    Guid Id,
    string Name,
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
    DateTime CreatedAt)
{
    /// <summary>
    /// Uses the same rule as the full view's FileExtension.
    /// </summary>
    public string FileExtension => 
        !string.IsNullOrWhiteSpace(FileName) 
            ? Path.GetExtension(FileName).TrimStart('.').ToUpperInvariant() 
            : "—";
}

public record CreateDocumentDto(
    string Name,
    string? Description,
    DocumentCategory Category,
    Guid? EmployeeId,
    DateOnly? ExpiryDate);

/// <summary>
/// Status defaults to null, so callers can build this record without supplying it.
/// </summary>
public record UpdateDocumentDto(
    Guid Id,
    string Name,
    string? Description,
    DocumentCategory Category,
    Guid? EmployeeId,
    DateOnly? ExpiryDate,
    bool IsActive,
    DocumentStatus? Status = null);

public record UpdateDocumentStatusDto(
    Guid Id,
    DocumentStatus Status);
