// Stand-in for the outside FileStorage.Core library, which no package registry serves: the
// storage contract DocumentService calls, written from its callers.
namespace FileStorage.Core;

public interface IFileStorageService
{
    Task<FileUploadResult> UploadFileAsync(string fileName, Stream content, string contentType);
    string GetFileUrl(string fileName);
    Task DeleteFileAsync(string fileName);
    Task<Stream> DownloadFileAsync(string fileName);
}

public record FileUploadResult(bool Success, string? ErrorMessage = null);
