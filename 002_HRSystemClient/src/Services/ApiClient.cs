/*
 * Every public call goes through SendAsync, which builds and sends the request and turns a failure
 * status into an exception; ReadAsync then deserializes the body and disposes the response. The
 * tenant and bearer headers live on the HttpClient's default headers, so they apply to every later
 * request made on that same client instance. The constructor seeds both headers from the saved
 * configuration and the token store.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Services;

/// <summary>
/// Talks JSON (web defaults) to the server over the shared HttpClient, with the tenant header
/// and the bearer token. A refused request throws: TenantException for the tenant errors the
/// server names, ApiException otherwise, after showing its message as an error toast; a 401 also
/// raises <see cref="Unauthorized"/>.
/// </summary>
public class ApiClient : IApiClient
{
    public const string TenantHeader = "X-Tenant-Domain";

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; the same instance is used
    /// both for sending bodies and for reading them.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _httpClient;

    public ApiClient(HttpClient httpClient, ITokenStorage tokenStorage, AppConfiguration configuration)
    {
        _httpClient = httpClient;
        if (!string.IsNullOrWhiteSpace(configuration.TenantDomain))
            SetTenantHeader(configuration.TenantDomain);
        // Only a non-empty stored token is applied; a null or empty one leaves the request without
        // an Authorization header.
        if (tokenStorage.GetAccessToken() is { Length: > 0 } token)
            SetAuthToken(token);
    }

    public event EventHandler? Unauthorized;

    public async Task<T> GetAsync<T>(string endpoint) => await ReadAsync<T>(await SendAsync(HttpMethod.Get, endpoint, null));

    public async Task<T> PostAsync<T>(string endpoint, object? data = null) => await ReadAsync<T>(await SendAsync(HttpMethod.Post, endpoint, data));

    /// <summary>
    /// The body is ignored; success means only that the call returned without throwing.
    /// </summary>
    public async Task PostSuccessAsync(string endpoint, object? data = null) => (await SendAsync(HttpMethod.Post, endpoint, data)).Dispose();

    public async Task<T> PutAsync<T>(string endpoint, object? data = null) => await ReadAsync<T>(await SendAsync(HttpMethod.Put, endpoint, data));

    public async Task<T> PatchAsync<T>(string endpoint, object? data = null) => await ReadAsync<T>(await SendAsync(HttpMethod.Patch, endpoint, data));

    public async Task<bool> DeleteAsync(string endpoint)
    {
        using var _ = await SendAsync(HttpMethod.Delete, endpoint, null);
        // This is always true when the method returns, because any failure status throws inside
        // SendAsync.
        return true;
    }

    public async Task<T> UploadFileAsync<T>(string endpoint, Stream fileStream, string fileName, string contentType,
        Dictionary<string, string>? formFields = null)
    {
        using var content = new MultipartFormDataContent();
        var file = new StreamContent(fileStream);
        // A blank content type falls back to the generic binary type.
        file.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
        content.Add(file, "file", fileName);
        // Extra fields go as text parts beside the file; null means none are sent.
        foreach (var (name, value) in formFields ?? new Dictionary<string, string>())
            content.Add(new StringContent(value), name);
        return await ReadAsync<T>(await SendAsync(HttpMethod.Post, endpoint, content));
    }

    public async Task<(byte[] Content, string FileName, string ContentType)?> DownloadFileAsync(string endpoint)
    {
        using var response = await SendAsync(HttpMethod.Get, endpoint, null);
        var bytes = await response.Content.ReadAsByteArrayAsync();
        var headers = response.Content.Headers;
        // Prefers the encoded filename* value, then the plain filename with its quotes stripped,
        // and otherwise uses "download".
        var fileName = headers.ContentDisposition?.FileNameStar ?? headers.ContentDisposition?.FileName?.Trim('"') ?? "download";
        return (bytes, fileName, headers.ContentType?.MediaType ?? "application/octet-stream");
    }

    public void SetTenantHeader(string tenantDomain)
    {
        // Removing the header first keeps a single value, because Add on the default headers would
        // otherwise append a second one.
        ClearTenantHeader();
        _httpClient.DefaultRequestHeaders.Add(TenantHeader, tenantDomain);
    }

    public void ClearTenantHeader() => _httpClient.DefaultRequestHeaders.Remove(TenantHeader);

    public void SetAuthToken(string token) =>
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

    public void ClearAuthToken() => _httpClient.DefaultRequestHeaders.Authorization = null;

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string endpoint, object? data)
    {
        using var request = new HttpRequestMessage(method, endpoint.TrimStart('/'))
        {
            Content = data switch
            {
                null => null,
                HttpContent content => content,
                _ => JsonContent.Create(data, data.GetType(), options: Json)
            }
        };
        var response = await _httpClient.SendAsync(request);
        // On success the response goes back to the caller, who must dispose it.
        if (response.IsSuccessStatusCode)
            return response;

        using (response)
        {
            // The error body is read before the response is disposed, and the Unauthorized event
            // fires before any exception is thrown, so its listeners react even though the call
            // fails.
            var error = await ReadErrorAsync(response);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                Unauthorized?.Invoke(this, EventArgs.Empty);
            // A recognised tenant error code other than Unauthorized throws TenantException
            // without a toast; an Unauthorized code falls through to the general path.
            if (Enum.TryParse<TenantErrorType>(error.ErrorCode, out var tenantError) && tenantError != TenantErrorType.Unauthorized)
                throw new TenantException(tenantError, error.Message);
            // A 401 gets no toast; the Unauthorized handlers are left to react to it.
            if (response.StatusCode != HttpStatusCode.Unauthorized)
                WeakReferenceMessenger.Default.Send(new ShowToastMessage(NotificationKind.Error, "Request failed",
                    error.Message, null, TimeSpan.FromSeconds(5)));
            throw new ApiException(error.Message, (int)response.StatusCode, error.ErrorCode);
        }
    }

    private static async Task<ErrorBody> ReadErrorAsync(HttpResponseMessage response)
    {
        try
        {
            // A body counts only if it parses and carries a non-empty message; otherwise the
            // message is built from the status, for example "The server answered 404 Not Found.".
            if (await response.Content.ReadFromJsonAsync<ErrorBody>(Json) is { Message.Length: > 0 } body)
                return body;
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException)
        {
        }
        return new ErrorBody($"The server answered {(int)response.StatusCode} {response.ReasonPhrase}.", null);
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
    {
        using (response)
        {
            var text = await response.Content.ReadAsStringAsync();
            // An empty or whitespace body yields default(T), which is null for the nullable DTO
            // types the services ask for, rather than a JSON error.
            return string.IsNullOrWhiteSpace(text) ? default! : JsonSerializer.Deserialize<T>(text, Json)!;
        }
    }

    private sealed record ErrorBody(string Message, string? ErrorCode);
}
