/*
 * Turns employment types and statuses into localized labels. Each switch maps a value to its
 * resource key, and Res looks that key up in the running application's resources.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

/// <summary>Localized labels for employment types and statuses (EmpType_* and Status_* keys).</summary>
public static class EmploymentDisplay
{
    public static string ToDisplayString(EmploymentType type) => Res(type switch
    {
        EmploymentType.FullTime => "EmpType_FullTime",
        EmploymentType.PartTime => "EmpType_PartTime",
        EmploymentType.Contract => "EmpType_Contract",
        EmploymentType.Internship => "EmpType_Internship",
        EmploymentType.Freelance => "EmpType_Freelance",
        EmploymentType.Remote => "EmpType_Remote",
        _ => null
    }, type.ToString());

    public static string ToDisplayString(EmploymentStatus status) => Res(status switch
    {
        EmploymentStatus.Active => "Status_Active",
        EmploymentStatus.Probation => "Status_Probation",
        EmploymentStatus.OnLeave => "Status_OnLeave",
        EmploymentStatus.Suspended => "Status_Suspended",
        EmploymentStatus.Resigned => "Status_Resigned",
        EmploymentStatus.Terminated => "Status_Terminated",
        _ => null
    }, status.ToString());

    /// <summary>
    /// Falls back to the enum name when the value has no key, the key is missing, or no application
    /// is running. For example, an unlisted status shows its ToString text.
    /// </summary>
    private static string Res(string? key, string fallback) =>
        key is not null && System.Windows.Application.Current?.Resources[key] is string text ? text : fallback;
}
