/*
 * Settings named by the "CloudTrial" section; they are off by default, with an empty server and an
 * optional user and password.
 */
namespace HRSystem.Application.Common;

public class CloudTrialOptions
{
    public const string SectionName = "CloudTrial";

    public bool Enabled { get; set; }
    public string DatabaseServer { get; set; } = string.Empty;
    public string? DatabaseUser { get; set; }
    public string? DatabasePassword { get; set; }
}
