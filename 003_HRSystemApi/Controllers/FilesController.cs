/*
 * Accepts multipart uploads, gives each file a fresh name and stores it through
 * IFileStorageService. Both actions end in StoreAsync: Upload first normalizes and checks a
 * caller-chosen folder, and UploadProfilePicture first insists on an image content type and uses a
 * fixed folder. StoreAsync builds a GUID-based key, writes the stream and answers with the URL the
 * storage service gives for that key.
 */
using System.Text.RegularExpressions;
using FileStorage.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Plain file storage: a multipart upload (into a folder, or a profile picture) answers with the
/// stored file's URL and names.
/// </summary>
[Route("api/files")]
[Authorize]
public partial class FilesController : ApiControllerBase
{
    private const string DefaultFolder = "uploads";
    private const string ProfilePictureFolder = "profile-pictures";

    private readonly IFileStorageService _storage;

    public FilesController(IFileStorageService storage) => _storage = storage;

    [HttpPost("upload")]
    public async Task<ActionResult<UploadedFileDto>> Upload(IFormFile? file, [FromForm] string? folder)
    {
        // Blank or missing folders fall back to uploads; otherwise surrounding spaces and then
        // edge slashes are trimmed, so " /hr/docs/ " becomes "hr/docs".
        folder = string.IsNullOrWhiteSpace(folder) ? DefaultFolder : folder.Trim().Trim('/');
        // The pattern allows one or more segments of letters, digits, '-' or '_' joined by single
        // slashes, so "a//b", ".." and names with spaces fail.
        if (!FolderPattern().IsMatch(folder))
            return Failure("The folder may hold only letters, digits, '-', '_' and '/' between names.");
        return await StoreAsync(file, folder);
    }

    [HttpPost("profile-picture")]
    public async Task<ActionResult<UploadedFileDto>> UploadProfilePicture(IFormFile? file)
    {
        // A null file skips this test and is rejected by StoreAsync with the file-required message
        // instead.
        if (file is not null && !file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            return Failure("A profile picture must be an image.");
        return await StoreAsync(file, ProfilePictureFolder);
    }

    private async Task<ActionResult<UploadedFileDto>> StoreAsync(IFormFile? file, string folder)
    {
        if (file is null || file.Length == 0)
            return Failure("A file is required.");
        // GetFileName keeps only the last path part of the client-sent name, and that part is
        // echoed back as OriginalFileName.
        var originalName = Path.GetFileName(file.FileName);
        var extension = Path.GetExtension(originalName);
        // The extension is kept, lower-cased, only when it is a dot followed by 1 to 10 letters or
        // digits, so "Photo.JPG" becomes profile-pictures/{guid}.jpg, "a.tar.gz" keeps only ".gz",
        // and a name with no extension gets none.
        var storedName = $"{folder}/{Guid.NewGuid()}{(ExtensionPattern().IsMatch(extension) ? extension.ToLowerInvariant() : string.Empty)}";
        // A content type that does not parse as a media type is stored as
        // application/octet-stream.
        var contentType = MediaTypeHeaderValue.TryParse(file.ContentType, out _) ? file.ContentType : "application/octet-stream";

        await using var stream = file.OpenReadStream();
        var upload = await _storage.UploadFileAsync(storedName, stream, contentType);
        if (!upload.Success)
            return Failure($"Failed to upload file: {upload.ErrorMessage}");
        // The URL comes from the storage service for the stored key, and the size is the uploaded
        // length in bytes.
        return Ok(new UploadedFileDto(_storage.GetFileUrl(storedName), storedName, originalName, contentType, file.Length));
    }

    [GeneratedRegex(@"^[A-Za-z0-9_-]+(/[A-Za-z0-9_-]+)*$")]
    private static partial Regex FolderPattern();

    [GeneratedRegex(@"^\.[A-Za-z0-9]{1,10}$")]
    private static partial Regex ExtensionPattern();
}

/// <summary>A stored file as the client reads it back.</summary>
public record UploadedFileDto(string Url, string StoredName, string OriginalFileName, string ContentType, long FileSize);
