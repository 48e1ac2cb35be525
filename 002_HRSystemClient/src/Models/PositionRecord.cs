/*
 * Holds one position row for display and inline editing. Every field is fixed at creation except
 * IsActive, the only property that raises change notifications, and two computed labels format the
 * salary and the experience.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace HRSystem.Client.Models;

/// <summary>
/// Display record for a Position row in the Positions page DataGrid + the
/// inline row editor.
/// </summary>
public partial class PositionRecord : ObservableObject
{
    public Guid Id { get; init; }
    public required string Title { get; init; }
    public required string Code { get; init; }
    public Guid? DepartmentId { get; init; }
    public required string DepartmentName { get; init; }

    public decimal? MinSalary { get; init; }
    public decimal? MaxSalary { get; init; }
    public int? RequiredExperienceYears { get; init; }

    public string Description { get; init; } = string.Empty;
    public string Currency { get; init; } = "EGP";
    public string Qualifications { get; init; } = string.Empty;

    [ObservableProperty]
    private bool _isActive = true;

    public int EmployeeCount { get; init; }

    public string SalaryRange
    {
        get
        {
            // With only one bound set, the other shows a dash; for example, MinSalary 5000 with no
            // MaxSalary and Currency EGP gives "5,000 - — EGP" under a culture that uses comma
            // grouping.
            if (MinSalary == null && MaxSalary == null) return "—";
            return $"{MinSalary?.ToString("N0") ?? "—"} - {MaxSalary?.ToString("N0") ?? "—"} {Currency}".Trim();
        }
    }

    public string ExperienceLabel
        => RequiredExperienceYears == null ? "—" : $"{RequiredExperienceYears:N0} year(s)";
}
