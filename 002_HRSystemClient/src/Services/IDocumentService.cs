using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

public interface IDocumentService
{
    /// <summary>Documents for one employee (profile panel).</summary>
    Task<List<DocumentListDto>?> GetByEmployeeAsync(Guid employeeId);

    /// <summary>Paged documents across all employees (company-wide list).</summary>
    Task<PagedResult<DocumentListDto>?> GetAllAsync(
        int page = 1,
        int pageSize = 20,
        string? searchTerm = null,
        DocumentCategory? category = null,
        DocumentStatus? status = null,
        string? fileExtension = null,
        DateTime? createdFrom = null,
        DateTime? createdTo = null);

    Task<DocumentDto?> GetByIdAsync(Guid documentId);
    /// <summary>
    /// Reads the file from localFilePath; description and expiry date may be null.
    /// </summary>
    Task<DocumentDto?> UploadAsync(Guid employeeId, string name, string? description,
        DocumentCategory category, DateOnly? expiryDate, string localFilePath);
    Task<DocumentDto?> UpdateAsync(UpdateDocumentDto dto);
    /// <summary>
    /// Changes the status by id alone, with no full update DTO.
    /// </summary>
    Task<DocumentDto?> UpdateStatusAsync(Guid documentId, DocumentStatus status);
    /// <summary>
    /// Delete reports success as a bool rather than returning the document.
    /// </summary>
    Task<bool> DeleteAsync(Guid documentId);

    /// <summary>Downloads the file to the given <paramref name="saveFolder"/>. Returns the local path.</summary>
    Task<string?> DownloadAsync(Guid documentId, string saveFolder);
}
