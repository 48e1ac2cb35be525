// Stand-in for the outside FileStorage.Core library: keeps files on local disk under a root
// folder; a file's URL is the public base URL (or, without one, the file path) plus its name.
namespace FileStorage.Core;

public class LocalFileStorageService : IFileStorageService
{
    private readonly string _rootPath;
    private readonly string _publicBaseUrl;

    public LocalFileStorageService(string rootPath, string? publicBaseUrl = null)
    {
        _rootPath = Path.GetFullPath(rootPath);
        _publicBaseUrl = publicBaseUrl?.TrimEnd('/') ?? string.Empty;
    }

    public async Task<FileUploadResult> UploadFileAsync(string fileName, Stream content, string contentType)
    {
        try
        {
            var path = ResolvePath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            if (content.CanSeek)
                content.Position = 0;
            await using var file = File.Create(path);
            await content.CopyToAsync(file);
            return new FileUploadResult(true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return new FileUploadResult(false, ex.Message);
        }
    }

    public string GetFileUrl(string fileName) =>
        string.IsNullOrEmpty(_publicBaseUrl) ? ResolvePath(fileName) : $"{_publicBaseUrl}/{fileName.TrimStart('/')}";

    public Task DeleteFileAsync(string fileName)
    {
        var path = ResolvePath(fileName);
        if (File.Exists(path))
            File.Delete(path);
        return Task.CompletedTask;
    }

    public Task<Stream> DownloadFileAsync(string fileName)
    {
        var path = ResolvePath(fileName);
        if (!File.Exists(path))
            throw new FileNotFoundException("Stored file not found", fileName);
        return Task.FromResult<Stream>(File.OpenRead(path));
    }

    private string ResolvePath(string fileName)
    {
        var path = Path.GetFullPath(Path.Combine(_rootPath, fileName));
        if (!path.StartsWith(_rootPath + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            throw new ArgumentException("File name leaves the storage root", nameof(fileName));
        return path;
    }
}
