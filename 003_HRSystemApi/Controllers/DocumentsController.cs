/*
 * Exposes document storage under api/documents through IDocumentService, each action gated by a
 * Documents permission. Most actions pass the service result to FromResult, but Upload and
 * Download do their own work. Upload turns the multipart form into a CreateDocumentDto plus a
 * stream, a name and a content type. Download unpacks a stream, file name and content type from
 * the result and returns them as a file. Update copies the route id into the body, while the
 * status patch sends only the new status.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Documents: multipart upload into the file storage, lists and searches, metadata and status
/// changes, download under the original file name and type, and an employee's compliance.
/// </summary>
[Route("api/documents")]
[Authorize]
[RequireModule("Documents")]
public class DocumentsController : ApiControllerBase
{
    private readonly IDocumentService _documents;

    public DocumentsController(IDocumentService documents) => _documents = documents;

    [HttpGet]
    [RequirePermission("Documents", "View")]
    public async Task<ActionResult<PagedResult<DocumentListDto>>> GetPaged([FromQuery] DocumentFilterDto filter) =>
        FromResult(await _documents.GetPagedAsync(filter));

    [HttpGet("by-employee/{employeeId:guid}")]
    [RequirePermission("Documents", "View")]
    public async Task<ActionResult<List<DocumentListDto>>> GetByEmployee(Guid employeeId) =>
        FromResult(await _documents.GetByEmployeeAsync(employeeId));

    [HttpGet("by-category/{category}")]
    [RequirePermission("Documents", "View")]
    public async Task<ActionResult<List<DocumentListDto>>> GetByCategory(DocumentCategory category) =>
        FromResult(await _documents.GetByCategoryAsync(category));

    [HttpGet("company")]
    [RequirePermission("Documents", "View")]
    public async Task<ActionResult<List<DocumentListDto>>> GetCompanyDocuments() =>
        FromResult(await _documents.GetCompanyDocumentsAsync());

    /// <summary>
    /// A missing searchTerm is sent as an empty string rather than null.
    /// </summary>
    [HttpGet("search")]
    [RequirePermission("Documents", "View")]
    public async Task<ActionResult<List<DocumentListDto>>> Search([FromQuery] string? searchTerm) =>
        FromResult(await _documents.SearchAsync(searchTerm ?? string.Empty));

    [HttpGet("compliance/{employeeId:guid}")]
    [RequirePermission("Documents", "View")]
    public async Task<ActionResult<DocumentComplianceDto>> GetCompliance(Guid employeeId) =>
        FromResult(await _documents.GetDocumentComplianceAsync(employeeId));

    [HttpGet("{id:guid}")]
    [RequirePermission("Documents", "View")]
    public async Task<ActionResult<DocumentDto?>> GetById(Guid id) => FromResult(await _documents.GetByIdAsync(id));

    [HttpPost("upload")]
    [RequirePermission("Documents", "Create")]
    public async Task<ActionResult<DocumentDto>> Upload(IFormFile? file, [FromForm] UploadDocumentForm form)
    {
        // Rejects both an absent file and an empty one before anything is opened or stored.
        if (file is null || file.Length == 0)
            return Failure("A file is required.");
        // await using disposes the read stream once the upload call finishes, whether it succeeds
        // or throws.
        await using var stream = file.OpenReadStream();
        // A missing name becomes an empty string; the other form fields pass through as bound.
        var dto = new CreateDocumentDto(form.Name ?? string.Empty, form.Description, form.Category, form.EmployeeId, form.ExpiryDate);
        // Keeps the client's content type only if it parses as a media type header. For example,
        // "text/plain" stays, while a malformed value becomes application/octet-stream.
        var contentType = MediaTypeHeaderValue.TryParse(file.ContentType, out _) ? file.ContentType : "application/octet-stream";
        // Path.GetFileName keeps only the last segment of the client's file name, so
        // "a/b/report.pdf" is passed on as "report.pdf".
        return FromResult(await _documents.UploadAsync(dto, stream, Path.GetFileName(file.FileName), contentType));
    }

    [HttpPut("{id:guid}")]
    [RequirePermission("Documents", "Update")]
    public async Task<ActionResult<DocumentDto>> Update(Guid id, UpdateDocumentDto dto) =>
        FromResult(await _documents.UpdateAsync(dto with { Id = id }));

    [HttpPatch("{id:guid}/status")]
    [RequirePermission("Documents", "Update")]
    public async Task<ActionResult<DocumentDto>> UpdateStatus(Guid id, UpdateDocumentStatusDto dto) =>
        FromResult(await _documents.UpdateStatusAsync(id, dto.Status));

    [HttpDelete("{id:guid}")]
    [RequirePermission("Documents", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _documents.DeleteAsync(id));

    [HttpGet("{id:guid}/download")]
    [RequirePermission("Documents", "View")]
    public async Task<IActionResult> Download(Guid id)
    {
        var result = await _documents.DownloadAsync(id);
        // A failed result is returned as an error response with its message, list and code, before
        // the tuple is touched.
        if (!result.IsSuccess)
            return Failure(result.Error, result.Errors, result.ErrorCode);
        var (stream, fileName, contentType) = result.Data;
        // The third argument sets the download file name, so the client receives the file under
        // that name with the stored content type.
        return File(stream, contentType, fileName);
    }
}

/// <summary>The form fields sent with an uploaded document.</summary>
public record UploadDocumentForm(string? Name, string? Description, DocumentCategory Category, Guid? EmployeeId, DateOnly? ExpiryDate);
