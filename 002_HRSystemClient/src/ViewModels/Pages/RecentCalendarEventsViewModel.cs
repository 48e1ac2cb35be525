/*
 * Immutable records used by the calendar events page for participant chips, department filters,
 * search results and event categories, each displayed by its name.
 */
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace HRSystem.Client.ViewModels.Pages;

public record ParticipantChip(string Name, bool IsTeam, Guid? EmployeeId = null);

public record DepartmentFilterChip(Guid? Id, string Name, bool IsAll)
{
    public override string ToString() => Name;
}

public record ParticipantSearchItem(
    ParticipantSearchKind Kind,
    string Title,
    string Subtitle,
    Guid? EmployeeId,
    Guid? DepartmentId,
    bool IsAllDepartment);

public record CategoryItem(string Name, string Icon)
{
    /// <summary>
    /// Reads the WPF resource keyed "EventCat_" plus Name; with no running application or a
    /// non-string value, Name itself is shown.
    /// </summary>
    public string LocalizedName => System.Windows.Application.Current?.Resources[$"EventCat_{Name}"] as string ?? Name;

    public override string ToString() => Name;
}
