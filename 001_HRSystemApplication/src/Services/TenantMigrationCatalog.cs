namespace HRSystem.Application.Services;

/// <summary>
/// The ordered list of migration ids a tenant schema is required to have
/// applied, together with the admin routes that apply pending migrations.
/// </summary>
public static class TenantMigrationCatalog
{
    /// <summary>
    /// Each value holds the HTTP verb and the path as one piece of text.
    /// </summary>
    public const string ApplyAllTenantsRoute = "POST /api/admin/maintenance/apply-migrations";
    /// <summary>
    /// The {id} segment is left unfilled, so it needs the tenant id put in before it can be called.
    /// </summary>
    public const string ApplySingleTenantRoute = "POST /api/tenants/{id}/update-database";

    /// <summary>
    /// The migrations whose tenant-schema requirement is checked, in a stable
    /// order, ending at the most recently added migration.
    /// </summary>
    public static readonly IReadOnlyList<string> RequiredAttendanceMigrations =
    [
        "20260811164047_AddLeaveRequestIsHalfDay",
        "20260811170003_TimesheetDayCreditsDecimal",
        "20260811175055_AddShiftAssignments",
        "20260811181157_AddAttendancePayrollHandoffFields",
        "20260811184106_AddTimesheetUnpaidLeaveDays",
        "20260811185208_AddPayrollEntryLateDeductionAmount",
    ];
}
