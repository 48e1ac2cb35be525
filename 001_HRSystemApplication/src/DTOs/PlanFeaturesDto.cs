using System.Collections.Generic;

namespace HRSystem.Application.DTOs
{
    /// <summary>
    /// DTO representing the features available based on the company's current plan.
    /// </summary>
    public record PlanFeaturesDto(
        string Plan,
        List<string> AllowedModules,
        bool HasAdvancedPermissions,
        bool HasMultiBranch,
        bool HasApiIntegrations,
        bool DocumentsLimited,
        int? MaxEmployees,
        int CurrentEmployeeCount = 0);
}
