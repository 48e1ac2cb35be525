/*
 * Uploads a local file to one of two API endpoints and hands back only the URL from the server's
 * FileUploadResult. Both public methods go through UploadToEndpointAsync. It checks that the file
 * exists, infers a content type from the extension, and streams the file through the injected
 * IApiClient along with any form fields.
 */
using System.IO;
using Microsoft.Win32;

namespace HRSystem.Client.Services;

/// <summary>
/// Result returned by the Api file upload endpoints.
/// </summary>
public record FileUploadResult(
    string Url,
    string StoredName,
    string OriginalFileName,
    string ContentType,
    long FileSize);

public class FileUploadService : IFileUploadService
{
    private IApiClient _apiClient;

    public FileUploadService(IApiClient apiClient)
    {
        this._apiClient = apiClient;
    }

    public async Task<string?> UploadProfilePictureAsync(string localFilePath)
    {
        // Profile-picture uploads send no extra form fields.
        return await this.UploadToEndpointAsync("api/files/profile-picture", localFilePath, null);
    }

    public async Task<string?> UploadFileAsync(string localFilePath, string? folder = null)
    {
        // The folder field is sent only when folder is non-blank; otherwise no form-field
        // dictionary is passed.
        Dictionary<string, string>? formFields = string.IsNullOrWhiteSpace(folder)
            ? null
            : new Dictionary<string, string> { ["folder"] = folder };

        return await this.UploadToEndpointAsync("api/files/upload", localFilePath, formFields);
    }

    private async Task<string?> UploadToEndpointAsync(string endpoint, string localFilePath, Dictionary<string, string>? formFields)
    {
        // A missing file returns null with no request, indistinguishable from a null server
        // response.
        if (!File.Exists(localFilePath))
        {
            return null;
        }

        string fileName = Path.GetFileName(localFilePath);
        string contentType = ResolveContentType(localFilePath);

        // The stream stays open for the whole upload and is disposed afterwards.
        await using FileStream stream = File.OpenRead(localFilePath);
        FileUploadResult? response = await this._apiClient.UploadFileAsync<FileUploadResult>(endpoint, stream, fileName, contentType, formFields);
        // Only Url is kept from the response; a null response gives null.
        return response?.Url;
    }

    private static string ResolveContentType(string path)
    {
        // Matching uses the lowercased extension, so "PHOTO.PNG" maps to image/png; this table
        // adds image, spreadsheet and text types, and anything unlisted, or no extension at all,
        // becomes application/octet-stream.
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
        else if (extension == ".gif")
        {
            result = "image/gif";
        }
        else if (extension == ".webp")
        {
            result = "image/webp";
        }
        else if (extension == ".ico")
        {
            result = "image/x-icon";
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
        else if (extension == ".xls")
        {
            result = "application/vnd.ms-excel";
        }
        else if (extension == ".xlsx")
        {
            result = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        }
        else if (extension == ".txt")
        {
            result = "text/plain";
        }
        else if (extension == ".csv")
        {
            result = "text/csv";
        }
        else
        {
            result = "application/octet-stream";
        }

        return result;
    }
}
