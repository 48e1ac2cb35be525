/*
 * Holds standalone setup settings for the StandaloneSetup section. When StateFilePath is left
 * empty, the configuration validator looks for its secrets file in a default location.
 */
namespace HRSystem.Application.Common;

public class StandaloneSetupOptions
{
    public const string SectionName = "StandaloneSetup";

    public string StateFilePath { get; set; } = string.Empty;
    public string DefaultDatabaseServer { get; set; } = "(local)\\SQLEXPRESS";
    public string DefaultPlan { get; set; } = "Growth";
    public bool AllowTrialSetup { get; set; } = true;
}
