namespace HRSystem.Application.Common;

public class DeploymentOptions
{
    public const string SectionName = "Deployment";

    public string Mode { get; set; } = "Cloud";
    public string DefaultPlan { get; set; } = "Growth";

    /// <summary>
    /// Skip tenant subscription checks (trial expiry, payment overdue, read-only).
    /// Ignored in Standalone mode.
    /// </summary>
    public bool SkipSubscriptionChecks { get; set; }

    /// <summary>
    /// True only when subscription checks are skipped outside Standalone mode.
    /// </summary>
    public bool AllowsSkippingSubscriptionChecks =>
        !IsStandalone && SkipSubscriptionChecks;

    public bool SkipSuperAdminSeed { get; set; }

    /// <summary>
    /// Any Mode other than "Standalone" in any casing, including empty or null, resolves to Cloud.
    /// </summary>
    public DeploymentModeKind GetModeKind() =>
        string.Equals(Mode, "Standalone", StringComparison.OrdinalIgnoreCase)
            ? DeploymentModeKind.Standalone
            : DeploymentModeKind.Cloud;

    /// <summary>
    /// Derived from Mode on each read, so changing Mode later changes this too.
    /// </summary>
    public bool IsStandalone => GetModeKind() == DeploymentModeKind.Standalone;
}
