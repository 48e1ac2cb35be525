using CommunityToolkit.Mvvm.ComponentModel;

namespace HRSystem.Client.Models;

public partial class DepartmentRecord : ObservableObject
{
    /// <summary>
    /// All members except IsActive are init-only and raise no change notifications.
    /// </summary>
    public Guid Id { get; init; }
    public required string Name { get; init; }
    public required string DepartmentHead { get; init; }
    public required string HeadInitials { get; init; }
    public string? HeadPhotoPath { get; init; }

    /// <summary>
    /// Only null counts as no photo, so an empty path still reports true.
    /// </summary>
    public bool HasHeadPhoto => HeadPhotoPath is not null;

    public required string IconBackground { get; init; }
    public required string IconForeground { get; init; }
    public required string IconData { get; init; }
    public int TotalMembers { get; init; }
    public int OpenPositions { get; init; }
    public bool HasOpenPositions => OpenPositions > 0;

    /// <summary>
    /// Active flag, raised as a <c>PropertyChanged</c> event whenever its value changes so the
    /// card and any detail panel re-render immediately when the user toggles the switch.
    /// </summary>
    [ObservableProperty]
    private bool _isActive = true;
}
