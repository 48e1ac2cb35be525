namespace HRSystem.Application.Common;

/// <summary>
/// Both values default to empty and come only from configuration.
/// </summary>
public class LocalFileStorageOptions
{
    public const string SectionName = "LocalFileStorage";

    /// <summary>Base directory for company logos (e.g. /var/www/hrsystem/uploads/logos).</summary>
    public string RootPath { get; set; } = string.Empty;

    /// <summary>Public base URL that serves <see cref="RootPath"/> (e.g. https://hr.example.com/uploads/logos).</summary>
    public string PublicBaseUrl { get; set; } = string.Empty;
}
