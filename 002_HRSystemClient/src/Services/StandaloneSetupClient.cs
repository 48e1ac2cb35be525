/*
 * Calls the setup routes directly over HttpClient with web JSON defaults, in three failure styles.
 * The status-style reads return default on a transport or JSON error. The initialize, trial and
 * validate posts go through PostAsync, which throws ApiException with the server's message on a
 * refused status. The apply calls go through TryPostAsync, which returns an Ok flag and an error
 * text. ValidateLicenseAsync catches the ApiException, so a rejected key reads as null. ErrorOf
 * builds the error message for both posting helpers.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// The standalone setup routes (api/standalone/setup/...), called on the shared HttpClient, so
/// they carry the tenant and token once a session has set them. A refused call gives null, or
/// (false, the server's message).
/// </summary>
public class StandaloneSetupClient : IStandaloneSetupClient
{
    private const string Base = "api/standalone/setup";
    /// <summary>
    /// Web defaults mean camelCase property names and case-insensitive reading, shared by every
    /// request and response here.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _httpClient;

    public StandaloneSetupClient(HttpClient httpClient) => _httpClient = httpClient;

    public Task<StandaloneSetupStatusDto?> GetStatusAsync(CancellationToken cancellationToken = default) =>
        GetAsync<StandaloneSetupStatusDto>($"{Base}/status", cancellationToken);

    public Task<StandaloneMigrationStatusDto?> GetMigrationStatusAsync(CancellationToken cancellationToken = default) =>
        GetAsync<StandaloneMigrationStatusDto>($"{Base}/migrations", cancellationToken);

    public async Task<InitializeStandaloneSetupResultDto?> InitializeAsync(InitializeStandaloneSetupDto dto, CancellationToken cancellationToken = default) =>
        await PostAsync<InitializeStandaloneSetupResultDto>($"{Base}/initialize", dto, cancellationToken);

    public async Task<InitializeStandaloneSetupResultDto?> StartTrialAsync(StartStandaloneTrialDto dto, CancellationToken cancellationToken = default) =>
        await PostAsync<InitializeStandaloneSetupResultDto>($"{Base}/trial", dto, cancellationToken);

    public async Task<VerifiedStandaloneLicenseDto?> ValidateLicenseAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        try
        {
            return await PostAsync<VerifiedStandaloneLicenseDto>($"{Base}/license/validate", new ApplyStandaloneLicenseDto(licenseKey), cancellationToken);
        }
        catch (ApiException)
        {
            return null;
        }
    }

    public Task<(bool Ok, string? Error)> ApplyLicenseAsync(string licenseKey, CancellationToken cancellationToken = default) =>
        TryPostAsync($"{Base}/license/apply", new ApplyStandaloneLicenseDto(licenseKey), cancellationToken);

    public Task<(bool Ok, string? Error)> ApplyMigrationsAsync(CancellationToken cancellationToken = default) =>
        TryPostAsync($"{Base}/migrations/apply", null, cancellationToken);

    public Task<StandaloneActivationChallengeDto?> GetActivationChallengeAsync(CancellationToken cancellationToken = default) =>
        GetAsync<StandaloneActivationChallengeDto>($"{Base}/activation-challenge", cancellationToken);

    /// <summary>
    /// A non-success status makes GetFromJsonAsync throw HttpRequestException, so refused calls and
    /// unreadable bodies both come back as default. Cancellation is not caught and propagates.
    /// </summary>
    private async Task<T?> GetAsync<T>(string path, CancellationToken cancellationToken)
    {
        try
        {
            return await _httpClient.GetFromJsonAsync<T>(path, Json, cancellationToken);
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException)
        {
            return default;
        }
    }

    /// <summary>Throws ApiException with the server's message when the call is refused.</summary>
    private async Task<T?> PostAsync<T>(string path, object body, CancellationToken cancellationToken)
    {
        // Transport failures are not caught here and propagate as HttpRequestException. The
        // response is disposed after its body or error has been read.
        using var response = await _httpClient.PostAsJsonAsync(path, body, Json, cancellationToken);
        if (!response.IsSuccessStatusCode)
            throw new ApiException(await ErrorOf(response), (int)response.StatusCode);
        return await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken);
    }

    /// <summary>
    /// Only transport errors are caught, returning false with the exception message. A failed
    /// status gives false with the text from ErrorOf. A null body, as in the migrations call, is
    /// posted as JSON null.
    /// </summary>
    private async Task<(bool Ok, string? Error)> TryPostAsync(string path, object? body, CancellationToken cancellationToken)
    {
        try
        {
            using var response = await _httpClient.PostAsJsonAsync(path, body, Json, cancellationToken);
            return response.IsSuccessStatusCode ? (true, null) : (false, await ErrorOf(response));
        }
        catch (HttpRequestException ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Prefers the message property of a JSON object body; a JSON null message falls back to the
    /// reason phrase. A body that is not JSON, not an object, or has no message gives the status
    /// line. For example, a 503 with an empty body yields "The server answered 503 Service
    /// Unavailable."
    /// </summary>
    private static async Task<string> ErrorOf(HttpResponseMessage response)
    {
        try
        {
            var body = await response.Content.ReadFromJsonAsync<JsonElement>(Json);
            if (body.ValueKind == JsonValueKind.Object && body.TryGetProperty("message", out var message))
                return message.GetString() ?? response.ReasonPhrase ?? "Request failed";
        }
        catch (JsonException)
        {
        }
        return $"The server answered {(int)response.StatusCode} {response.ReasonPhrase}.";
    }
}
