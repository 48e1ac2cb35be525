using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

/// <summary>One document card of the profile's documents tab.</summary>
public record DocumentItem(Guid Id, string Name, string Meta, DocumentCategory Category, string CategoryLabel, string Date);

/// <summary>One entry of the profile's employment timeline, newest first.</summary>
public record TimelineItem(string Title, string Label, string? Description, string? ReasonLabel, bool IsCurrent);

/// <summary>A work shift choice of the job tab; the placeholder has an empty id.</summary>
public record WorkShiftSelectItem(Guid Id, string Name)
{
    public override string ToString() => Name;
}
