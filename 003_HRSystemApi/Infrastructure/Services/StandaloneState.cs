using System.Text.Json;
using HRSystem.Application.Common;
using Microsoft.Extensions.Options;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// What a standalone installation keeps between runs, in the JSON file at
/// StandaloneSetup:StateFilePath (by default standalone-state.json beside the program): its
/// installation id, its one tenant, the applied licence key and the revoked or superseded
/// licences it has learnt of.
/// </summary>
public class StandaloneState
{
    public Guid InstallationId { get; set; } = Guid.NewGuid();
    public Guid? TenantId { get; set; }
    public string? TenantDomain { get; set; }
    public string? LicenseKey { get; set; }
    public HashSet<Guid> RevokedLicenseIds { get; set; } = new();
    public HashSet<string> SupersededFingerprints { get; set; } = new();
}

public class StandaloneStateStore
{
    private static readonly object Gate = new();
    private readonly string _path;

    public StandaloneStateStore(IOptions<StandaloneSetupOptions> options)
    {
        _path = string.IsNullOrWhiteSpace(options.Value.StateFilePath)
            ? Path.Combine(AppContext.BaseDirectory, "standalone-state.json")
            : options.Value.StateFilePath;
    }

    public StandaloneState Load()
    {
        lock (Gate)
        {
            if (File.Exists(_path))
                return JsonSerializer.Deserialize<StandaloneState>(File.ReadAllText(_path)) ?? new StandaloneState();
            var state = new StandaloneState();
            Write(state);
            return state;
        }
    }

    public void Save(StandaloneState state)
    {
        lock (Gate)
            Write(state);
    }

    private void Write(StandaloneState state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, JsonSerializer.Serialize(state));
    }
}
