/*
 * Uploads a local file, optionally into a folder, or a profile picture, returning a nullable
 * string.
 */
namespace HRSystem.Client.Services;

public interface IFileUploadService
{
    Task<string?> UploadProfilePictureAsync(string localFilePath);
    Task<string?> UploadFileAsync(string localFilePath, string? folder = null);
}
