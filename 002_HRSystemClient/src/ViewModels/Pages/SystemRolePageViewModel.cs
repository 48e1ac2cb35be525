/*
 * Holds the item models bound by the system role page and its work shift options. RoleItem and
 * ModulePermission keep raw values and compute their display text through static helpers on
 * SystemRoleTabViewModel on every read. After a language change, calling RoleItem.RefreshLocalized
 * raises change notifications for the computed text and cascades to each permission row.
 * WorkShiftItem is an immutable record of shift values that are already formatted for display.
 * WorkShiftDayOption labels a weekday from application resources.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace HRSystem.Client.ViewModels.Pages;

// ══════════════════════════════════════════════════════════════════
//  ROLE ITEM
// ══════════════════════════════════════════════════════════════════
public partial class RoleItem : ObservableObject
{
    public Guid Id { get; set; }

    // Store raw values; expose localized computed properties
    public string RawName {get;set;}=string.Empty;
    public string RawDescription {get;set;}=string.Empty;

    /// <summary>
    /// Name and Description are recomputed on each read and raise no notification when RawName or
    /// RawDescription is set, so bound views only update through RefreshLocalized.
    /// </summary>
    public string Name => SystemRoleTabViewModel.LocalizeRoleName(RawName);
    public string Description => SystemRoleTabViewModel.LocalizeRoleDescription(RawName, RawDescription);
    public bool   IsSystemRole { get; set; }

    /// <summary>
    /// The generated IsSelected property raises change notifications, unlike the plain
    /// auto-properties around it.
    /// </summary>
    [ObservableProperty] private bool _isSelected;

    public ObservableCollection<ModulePermission> Permissions { get; } = new();
    /// <summary>
    /// This list is independent of Permissions; nothing in this class converts between the two.
    /// </summary>
    public List<string> BackendPermissions { get; set; } = new();

    /// <summary>Re-fires Name/Description so the XAML edit/list bindings recompute when language changes.</summary>
    public void RefreshLocalized()
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Description));
        // also re-localize each permission row
        foreach (var p in Permissions) p.RefreshLocalized();
    }
}

// ══════════════════════════════════════════════════════════════════
//  MODULE PERMISSION
// ══════════════════════════════════════════════════════════════════
public partial class ModulePermission : ObservableObject
{
    public string Module      { get; set; } = string.Empty;
    public string DisplayName => SystemRoleTabViewModel.GetModuleLabel(Module);
    public string Description => SystemRoleTabViewModel.GetModuleDescription(Module);
    public string IconPath    { get; set; } = string.Empty;

    /// <summary>Re-fires DisplayName/Description so the permission matrix recomputes on language switch.</summary>
    public void RefreshLocalized()
    {
        OnPropertyChanged(nameof(DisplayName));
        OnPropertyChanged(nameof(Description));
    }

    // Capability flags per module
    public bool HasView    { get; set; } = true;
    public bool HasCreate  { get; set; } = true;
    public bool HasEdit    { get; set; } = true;
    public bool HasDelete  { get; set; } = true;
    public bool HasApprove { get; set; } = true;
    public bool ApproveLocked { get; set; } = false;

    /// <summary>
    /// Each field generates a notifying property (View, Create, Edit, Delete, Approve) holding the
    /// granted state for this module.
    /// </summary>
    [ObservableProperty] private bool _view;
    [ObservableProperty] private bool _create;
    [ObservableProperty] private bool _edit;
    [ObservableProperty] private bool _delete;
    [ObservableProperty] private bool _approve;
}

// ══════════════════════════════════════════════════════════════════
//  WORK SHIFT MODELS
// ══════════════════════════════════════════════════════════════════
public record WorkShiftItem(
    Guid Id,
    string Name,
    string Description,
    string TimeRange,
    string BreakDuration,
    string RotationLabel,
    string ExpectedHours,
    int GracePeriodMinutes,
    string OvertimeThreshold,
    bool IsActive,
    int EmployeeCount,
    int WorkingDaysMask = 0,
    HRSystem.Domain.Enums.ShiftRotationPattern? RotationPattern = null);

public partial class WorkShiftDayOption : ObservableObject
{
    [ObservableProperty] private bool _isSelected;
    public DayOfWeek Day { get; init; }
    /// <summary>
    /// Label is looked up on each read; a value outside the seven days falls back to the enum name.
    /// </summary>
    public string Label => Day switch
    {
        DayOfWeek.Sunday    => Res("Cal_WdSun"),
        DayOfWeek.Monday    => Res("Cal_WdMon"),
        DayOfWeek.Tuesday   => Res("Cal_WdTue"),
        DayOfWeek.Wednesday => Res("Cal_WdWed"),
        DayOfWeek.Thursday  => Res("Cal_WdThu"),
        DayOfWeek.Friday    => Res("Cal_WdFri"),
        DayOfWeek.Saturday  => Res("Cal_WdSat"),
        _ => Day.ToString()
    };

    /// <summary>Forces re-evaluation of <see cref="Label"/> after a language change.</summary>
    public void RefreshLocalized() => OnPropertyChanged(nameof(Label));

    /// <summary>
    /// Returns the key itself when there is no running Application or the resource is not a string,
    /// so a missing "Cal_WdMon" shows as "Cal_WdMon".
    /// </summary>
    private static string Res(string key)
        => System.Windows.Application.Current?.Resources[key] as string ?? key;
}
