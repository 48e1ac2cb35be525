/*
 * Maps a SubscriptionPlan to the modules it unlocks, its employee cap, its feature flags and its
 * display text. The tiers are cumulative: core modules for every plan, growth modules for Growth
 * and Enterprise, and audit logs plus enterprise modules only for Enterprise. GetModulesToStrip
 * and ResolveMaxEmployeesForPlan reuse the same tiers and caps.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Common;

public static class PlanFeatures
{
    private static readonly string[] CoreModules =
    [
        "Company", "Departments", "Positions", "Holidays", "Users",
        "Dashboard", "Employees", "Attendance", "Leaves", "Documents", "Settings"
    ];

    private static readonly string[] GrowthModules =
    [
        "WorkShifts", "Events", "Payroll", "Performance", "Recruitment", "Reports"
    ];

    private static readonly string[] EnterpriseModules =
    [
        "Contracts", "LeavePolicies", "Policies", "Timesheets", "Benefits",
        "Assets", "Training", "Disciplinary", "Onboarding", "Offboarding", "ApprovalWorkflows"
    ];

    /// <summary>
    /// Builds a fresh case-insensitive set on each call; a plan value outside the three named ones
    /// gets only the core modules plus Roles.
    /// </summary>
    public static IReadOnlySet<string> GetAllowedModules(SubscriptionPlan plan)
    {
        var allowed = new HashSet<string>(CoreModules, StringComparer.OrdinalIgnoreCase);

        if (plan is SubscriptionPlan.Growth or SubscriptionPlan.Enterprise)
        {
            foreach (var module in GrowthModules)
                allowed.Add(module);
        }

        if (plan == SubscriptionPlan.Enterprise)
        {
            allowed.Add("AuditLogs");
            foreach (var module in EnterpriseModules)
                allowed.Add(module);
        }

        // Roles is granted on every plan, even though only Enterprise may change roles through
        // CanMutateRoles.
        allowed.Add("Roles");
        return allowed;
    }

    /// <summary>
    /// Rebuilds the allowed set on every check, so module names match regardless of case.
    /// </summary>
    public static bool IsModuleAllowed(SubscriptionPlan plan, string module) =>
        GetAllowedModules(plan).Contains(module);

    public static bool HasAdvancedPermissions(SubscriptionPlan plan) =>
        plan == SubscriptionPlan.Enterprise;

    public static bool HasMultiBranch(SubscriptionPlan plan) =>
        plan == SubscriptionPlan.Enterprise;

    public static bool HasApiIntegrations(SubscriptionPlan plan) =>
        plan == SubscriptionPlan.Enterprise;

    public static bool DocumentsLimited(SubscriptionPlan plan) =>
        plan == SubscriptionPlan.Starter;

    /// <summary>
    /// Null means no cap; any unlisted plan value falls back to the Starter limit of 50.
    /// </summary>
    public static int? GetMaxEmployees(SubscriptionPlan plan) =>
        plan switch
        {
            SubscriptionPlan.Starter => 50,
            SubscriptionPlan.Growth => 200,
            SubscriptionPlan.Enterprise => null,
            _ => 50
        };

    public static bool CanMutateRoles(SubscriptionPlan plan) =>
        HasAdvancedPermissions(plan);

    /// <summary>
    /// Roles is not among the known modules, so it is never returned for stripping.
    /// </summary>
    public static IReadOnlySet<string> GetModulesToStrip(SubscriptionPlan newPlan)
    {
        var allKnown = new HashSet<string>(CoreModules, StringComparer.OrdinalIgnoreCase);
        foreach (var module in GrowthModules)
            allKnown.Add(module);
        foreach (var module in EnterpriseModules)
            allKnown.Add(module);
        allKnown.Add("AuditLogs");

        var allowed = GetAllowedModules(newPlan);
        // Moving to Starter, for example, strips every growth and enterprise module plus
        // AuditLogs.
        return allKnown.Where(m => !allowed.Contains(m)).ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    public static string GetPlanDisplayName(SubscriptionPlan plan) =>
        plan switch
        {
            SubscriptionPlan.Starter => "Starter",
            SubscriptionPlan.Growth => "Growth",
            SubscriptionPlan.Enterprise => "Enterprise",
            _ => plan.ToString()
        };

    public static string FormatEmployeeLimit(int? maxEmployees) =>
        maxEmployees.HasValue
            ? $"Up to {maxEmployees.Value} employees"
            : "Unlimited employees";

    /// <summary>
    /// A missing or non-positive request takes the plan cap; otherwise the request is clamped to
    /// the cap. Growth with 500 gives 200, Enterprise with 500 keeps 500, and Growth with 0 gives
    /// 200.
    /// </summary>
    public static int? ResolveMaxEmployeesForPlan(
        SubscriptionPlan plan,
        int? requestedMaxEmployees)
    {
        var planCap = GetMaxEmployees(plan);

        if (!requestedMaxEmployees.HasValue || requestedMaxEmployees.Value <= 0)
            return planCap;

        if (!planCap.HasValue)
            return requestedMaxEmployees;

        return Math.Min(requestedMaxEmployees.Value, planCap.Value);
    }

    public static IReadOnlyList<string> GetFeatureSummary(SubscriptionPlan plan, int? maxEmployees = null)
    {
        // An explicit maxEmployees overrides the plan cap in the label; Enterprise with none gives
        // "Unlimited employees".
        var limitLabel = FormatEmployeeLimit(maxEmployees ?? GetMaxEmployees(plan));

        return plan switch
        {
            SubscriptionPlan.Starter =>
            [
                "Basic dashboard",
                "Employees, attendance, leaves",
                limitLabel,
                "Notifications and limited documents"
            ],
            SubscriptionPlan.Growth =>
            [
                "Full dashboard and reports",
                "Work shifts, calendar, payroll, performance",
                limitLabel,
                "Recruitment (basic) and unlimited documents"
            ],
            SubscriptionPlan.Enterprise =>
            [
                "Everything in Growth",
                limitLabel,
                "Contracts, timesheets, benefits, training, and more",
                "Advanced permissions (custom roles)",
                "Multi-branch and API integrations"
            ],
            _ => Array.Empty<string>()
        };
    }

    /// <summary>
    /// A fixed list that is not filtered by plan here; it includes growth and enterprise modules
    /// alongside core ones.
    /// </summary>
    public static readonly string[] RoleMatrixModules =
    [
        "Employees", "Payroll", "Leaves", "Attendance", "Performance", "Settings",
        "WorkShifts", "Events", "Recruitment", "Reports", "Documents", "Contracts",
        "Timesheets", "Benefits", "Training"
    ];
}
