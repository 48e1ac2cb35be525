/*
 * Settings are loaded once at construction, and the built-in defaults stay in place for any
 * missing value or when the file is absent, unreadable or malformed. Each save writes all three
 * values back. Read and write errors are swallowed, so a failed save leaves only the in-memory
 * values changed.
 */
using System.IO;
using System.Text.Json;

namespace HRSystem.Client.Services;

/// <summary>
/// Where the client finds its server, in which mode it runs and which tenant it last used, kept
/// in %AppData%\HRSystem\client-settings.json beside the token file.
/// </summary>
public class AppConfiguration
{
    private const string StandaloneMode = "Standalone";

    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HRSystem", "client-settings.json");

    public AppConfiguration()
    {
        try
        {
            if (File.Exists(FilePath) && JsonSerializer.Deserialize<Stored>(File.ReadAllText(FilePath)) is { } stored)
            {
                ApiBaseUrl = stored.ApiBaseUrl ?? ApiBaseUrl;
                DeploymentMode = stored.DeploymentMode ?? DeploymentMode;
                // A stored null tenant becomes empty, which matches the default.
                TenantDomain = stored.TenantDomain ?? string.Empty;
            }
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
        }
    }

    public string ApiBaseUrl { get; set; } = "http://127.0.0.1:5080/";

    public string DeploymentMode { get; private set; } = "Cloud";

    public string TenantDomain { get; set; } = string.Empty;

    /// <summary>
    /// The comparison ignores case, so "standalone" also counts; any other value, including an
    /// unknown one, means cloud.
    /// </summary>
    public bool IsStandalone => string.Equals(DeploymentMode, StandaloneMode, StringComparison.OrdinalIgnoreCase);

    public bool IsCloud => !IsStandalone;

    public void SetDeploymentMode(string mode)
    {
        // Unlike the other settings, the mode is saved to disk as soon as it is set.
        DeploymentMode = mode;
        SaveConfiguration();
    }

    public void SaveConfiguration()
    {
        try
        {
            // The folder is created on the first save if it does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new Stored(ApiBaseUrl, DeploymentMode, TenantDomain)));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    private sealed record Stored(string? ApiBaseUrl, string? DeploymentMode, string? TenantDomain);
}
