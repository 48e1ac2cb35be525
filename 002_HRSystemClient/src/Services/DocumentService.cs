/*
 * Builds the HTTP requests for listing, looking up, uploading, editing, re-statusing, deleting and
 * downloading documents, and sends each one through the injected IApiClient, which is the only
 * state the class holds. Filters become query-string parameters. Uploads become a file stream plus
 * multipart form fields. Downloads are written into a local folder. Only upload and download touch
 * the local disk; every other method turns its arguments into a route and returns whatever the API
 * call deserializes.
 */
using System.IO;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

/// <summary>
/// Client-side proxy that forwards document operations to the
/// Api — the desktop client never touches SQL directly.
/// </summary>
public class DocumentService : IDocumentService
{
    private IApiClient _apiClient;

    public DocumentService(IApiClient apiClient)
    {
        this._apiClient = apiClient;
    }

    /// <summary>
    /// No local filtering happens here; the list is whatever GetAsync deserializes for that
    /// employee's route.
    /// </summary>
    public async Task<List<DocumentListDto>> GetByEmployeeAsync(Guid employeeId)
    {
        string path = $"api/documents/by-employee/{employeeId}";
        return await this._apiClient.GetAsync<List<DocumentListDto>>(path);
    }

    public async Task<PagedResult<DocumentListDto>> GetAllAsync(
        int page = 1,
        int pageSize = 20,
        string? searchTerm = null,
        DocumentCategory? category = null,
        DocumentStatus? status = null,
        string? fileExtension = null,
        DateTime? createdFrom = null,
        DateTime? createdTo = null)
    {
        // Page and pageSize are always sent, so even a call with no filters asks for a specific
        // page; the defaults give "page=1&pageSize=20".
        string queryString = $"page={page}&pageSize={pageSize}";
        // Blank or whitespace search terms are left out; any other term is escaped, so "a b"
        // becomes "&searchTerm=a%20b".
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            queryString = queryString + "&searchTerm=" + Uri.EscapeDataString(searchTerm);
        }

        // Enums go into the query as their numeric values, not their names.
        if (category.HasValue)
        {
            queryString += $"&category={(int)category.Value}";
        }

        if (status.HasValue)
        {
            queryString += $"&status={(int)status.Value}";
        }

        if (!string.IsNullOrWhiteSpace(fileExtension))
        {
            queryString = queryString + "&fileExtension=" + Uri.EscapeDataString(fileExtension);
        }

        if (createdFrom.HasValue)
        {
            // The round-trip "O" format contains colons and may carry a '+' offset, so it is
            // escaped to keep the query string intact.
            queryString = queryString + "&createdFrom=" + Uri.EscapeDataString(createdFrom.Value.ToString("O"));
        }

        if (createdTo.HasValue)
        {
            queryString = queryString + "&createdTo=" + Uri.EscapeDataString(createdTo.Value.ToString("O"));
        }

        string requestPath = "api/documents?" + queryString;
        return await this._apiClient.GetAsync<PagedResult<DocumentListDto>>(requestPath);
    }

    public async Task<DocumentDto?> GetByIdAsync(Guid documentId)
    {
        string path = $"api/documents/{documentId}";
        return await this._apiClient.GetAsync<DocumentDto>(path);
    }

    public async Task<DocumentDto?> UploadAsync(
        Guid employeeId,
        string name,
        string? description,
        DocumentCategory category,
        DateOnly? expiryDate,
        string localFilePath)
    {
        // A missing local file returns null before any request is made, which callers see the same
        // way as a null API response.
        if (!File.Exists(localFilePath))
        {
            return null;
        }

        string fileName = Path.GetFileName(localFilePath);
        string contentType = ResolveContentType(localFilePath);

        // Unlike the list query, category travels here as the enum name produced by ToString.
        Dictionary<string, string> formFields = new Dictionary<string, string>
        {
            ["name"] = name,
            ["category"] = category.ToString(),
        };

        if (!string.IsNullOrWhiteSpace(description))
        {
            formFields["description"] = description;
        }

        // An employeeId equal to Guid.Empty is not sent as a form field at all.
        if (employeeId != Guid.Empty)
        {
            formFields["employeeId"] = employeeId.ToString();
        }

        if (expiryDate.HasValue)
        {
            // The expiry date is sent as yyyy-MM-dd text.
            formFields["expiryDate"] = expiryDate.Value.ToString("yyyy-MM-dd");
        }

        // With await using, the file stays open until the upload call finishes and is disposed
        // afterwards.
        await using FileStream stream = File.OpenRead(localFilePath);
        return await this._apiClient.UploadFileAsync<DocumentDto>("api/documents/upload", stream, fileName, contentType, formFields);
    }

    public async Task<DocumentDto?> UpdateAsync(UpdateDocumentDto dto)
    {
        // The route id is taken from dto.Id, so the DTO must carry the document's id.
        return await this._apiClient.PutAsync<DocumentDto>($"api/documents/{dto.Id}", dto);
    }

    public async Task<DocumentDto?> UpdateStatusAsync(Guid documentId, DocumentStatus status)
    {
        // The id appears both in the route and in the payload body.
        UpdateDocumentStatusDto payload = new UpdateDocumentStatusDto(documentId, status);
        return await this._apiClient.PatchAsync<DocumentDto>($"api/documents/{documentId}/status", payload);
    }

    public async Task<bool> DeleteAsync(Guid documentId)
    {
        // Any exception from the delete call is swallowed and reported as false, the same as a
        // delete the API refuses.
        try
        {
            return await this._apiClient.DeleteAsync($"api/documents/{documentId}");
        }
        catch
        {
            return false;
        }
    }

    public async Task<string?> DownloadAsync(Guid documentId, string saveFolder)
    {
        (byte[] Content, string FileName, string ContentType)? download = await this._apiClient.DownloadFileAsync($"api/documents/{documentId}/download");
        // A null download result means nothing is written and null is returned.
        if (!download.HasValue)
        {
            return null;
        }

        (byte[] Content, string FileName, string ContentType) tuple;

        tuple = download.Value;

        byte[] content = tuple.Content;
        // Only the last path component of the server-supplied name is kept, so "a/b/report.pdf"
        // becomes "report.pdf" and lands directly in saveFolder; a null name becomes an empty
        // string here.
        string resolvedName = Path.GetFileName(tuple.FileName ?? string.Empty);
        // Empty, whitespace, "." or ".." names yield null with nothing written.
        if (string.IsNullOrWhiteSpace(resolvedName) || resolvedName == "." || resolvedName == "..")
        {
            return null;
        }

        string targetPath = Path.Combine(saveFolder, resolvedName);
        // An existing file with the same name in saveFolder is overwritten.
        await File.WriteAllBytesAsync(targetPath, content);
        return targetPath;
    }

    private static string ResolveContentType(string path)
    {
        // Matching uses the lowercased extension, so "SCAN.PDF" maps to application/pdf; any
        // unlisted extension, or none, falls back to application/octet-stream.
        string extension = Path.GetExtension(path).ToLowerInvariant();
        string result;

        if (extension == ".jpg" || extension == ".jpeg")
        {
            result = "image/jpeg";
        }
        else if (extension == ".png")
        {
            result = "image/png";
        }
        else if (extension == ".pdf")
        {
            result = "application/pdf";
        }
        else if (extension == ".doc")
        {
            result = "application/msword";
        }
        else if (extension == ".docx")
        {
            result = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        }
        else
        {
            result = "application/octet-stream";
        }

        return result;
    }
}
