/*
 * Contract for a client that sends typed GET, POST, PUT, PATCH and DELETE calls to endpoint
 * strings, plus file upload and download. Set and Clear pairs for the tenant header and auth token
 * stand apart from the request methods, and the Unauthorized event gives callers a hook for
 * rejected credentials.
 */
using System.IO;

namespace HRSystem.Client.Services;

public interface IApiClient
{
    Task<T> GetAsync<T>(string endpoint);
    Task<T> PostAsync<T>(string endpoint, object? data = null);
    /// <summary>POST that does not return a typed response.</summary>
    Task PostSuccessAsync(string endpoint, object? data = null);
    Task<T> PutAsync<T>(string endpoint, object? data = null);
    Task<T> PatchAsync<T>(string endpoint, object? data = null);
    Task<bool> DeleteAsync(string endpoint);
    /// <summary>
    /// formFields is optional and is sent alongside the stream, file name and content type.
    /// </summary>
    Task<T> UploadFileAsync<T>(string endpoint, Stream fileStream, string fileName, string contentType, Dictionary<string, string>? formFields = null);
    /// <summary>
    /// The result is a nullable tuple, so callers must handle null as well as the bytes, file name
    /// and content type.
    /// </summary>
    Task<(byte[] Content, string FileName, string ContentType)?> DownloadFileAsync(string endpoint);
    void SetTenantHeader(string tenantDomain);
    void ClearTenantHeader();
    void SetAuthToken(string token);
    void ClearAuthToken();
    event EventHandler Unauthorized;
}
