/*
 * Declares document operations as Result-wrapped DTOs: lists and searches yield DocumentListDto
 * items, while single reads, uploads, edits and status changes yield the full DocumentDto.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service interface for Document operations
/// </summary>
public interface IDocumentService
{
    Task<Result<DocumentDto?>> GetByIdAsync(Guid id);
    Task<Result<PagedResult<DocumentListDto>>> GetPagedAsync(DocumentFilterDto filter);
    Task<Result<List<DocumentListDto>>> GetByEmployeeAsync(Guid employeeId);
    Task<Result<List<DocumentListDto>>> GetByCategoryAsync(DocumentCategory category);
    Task<Result<List<DocumentListDto>>> GetCompanyDocumentsAsync();
    /// <summary>
    /// This search takes no limit parameter, unlike the repository search it sits beside.
    /// </summary>
    Task<Result<List<DocumentListDto>>> SearchAsync(string searchTerm);
    /// <summary>
    /// File content arrives as a separate stream, name and content type alongside the metadata DTO.
    /// </summary>
    Task<Result<DocumentDto>> UploadAsync(CreateDocumentDto dto, Stream fileStream, string fileName, string contentType);
    Task<Result<DocumentDto>> UpdateAsync(UpdateDocumentDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
    /// <summary>
    /// Download hands back the stream with its file name and content type as a tuple.
    /// </summary>
    Task<Result<(Stream Stream, string FileName, string ContentType)>> DownloadAsync(Guid id);
    Task<Result<DocumentDto>> UpdateStatusAsync(Guid id, DocumentStatus status);

    /// <summary>
    /// Get compliance status for an employee's documents
    /// </summary>
    Task<Result<DocumentComplianceDto>> GetDocumentComplianceAsync(Guid employeeId);
}
