/*
 * Holds two display models for an org chart. DepartmentItem is an observable department card whose
 * derived texts (head details, initials, member counts) raise change notifications whenever the
 * fields they read change. EmployeeItem is a plain data holder for one employee's display details.
 * The member count follows the Members collection through a handler set up in the constructor, and
 * the head texts show placeholders while no head is assigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace HRSystem.Client.ViewModels;

// ── DepartmentItem ─────────────────────────────────────────────────────────
public partial class DepartmentItem : ObservableObject
{
    public Guid?  Id          { get; set; }
    public int    SortOrder   { get; set; }
    /// <summary>
    /// While Head is null these show "—", an empty string, "?" and a gray brush; they refresh
    /// because the _head field names them in NotifyPropertyChangedFor.
    /// </summary>
    public string HeadName    => Head?.Name ?? "—";
    public string HeadTitle   => Head?.Title ?? string.Empty;
    public string HeadInitials => Head?.Initials ?? "?";
    public Brush  HeadAvatarBrush => Head?.AvatarBrush ?? Brushes.Gray;
    /// <summary>
    /// A Name of "sales" yields "S", and an empty Name yields "?".
    /// </summary>
    public string NameInitial => Name.Length > 0 ? Name[0].ToString().ToUpper() : "?";
    /// <summary>
    /// With 3 members these read "3 Members" and "MEMBERS (3)".
    /// </summary>
    public string MemberCountText   => $"{ActiveMemberCount} Members";
    public string MembersHeaderText => $"MEMBERS ({ActiveMemberCount})";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(NameInitial))]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private bool _isExpanded;

    [ObservableProperty]
    private bool _isBeingEdited;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(MemberCountText)), NotifyPropertyChangedFor(nameof(MembersHeaderText))]
    private int _activeMemberCount;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HeadName)), NotifyPropertyChangedFor(nameof(HeadTitle)),
     NotifyPropertyChangedFor(nameof(HeadInitials)), NotifyPropertyChangedFor(nameof(HeadAvatarBrush))]
    private EmployeeItem? _head;

    public string Code       { get; set; } = string.Empty;
    public bool   IsActive   { get; set; } = true;
    public ObservableCollection<EmployeeItem> Members { get; } = new();

    public DepartmentItem()
    {
        // After each add, remove or reset this sets the count to Members.Count, so it stays 0
        // until the collection first changes.
        Members.CollectionChanged += (_, _) => ActiveMemberCount = Members.Count;
    }

    /// <summary>
    /// The generated ToggleExpandCommand flips IsExpanded on each execution.
    /// </summary>
    [RelayCommand]
    private void ToggleExpand() => IsExpanded = !IsExpanded;
}

// ── EmployeeItem ───────────────────────────────────────────────────────────
public class EmployeeItem
{
    /// <summary>
    /// Only Id can be set after construction; ToString returns Name, so plain text rendering shows
    /// the employee's name.
    /// </summary>
    public Guid?  Id          { get; set; }
    public string Name        { get; init; } = string.Empty;
    public string Title       { get; init; } = string.Empty;
    public string Initials    { get; init; } = string.Empty;
    public Brush  AvatarBrush { get; init; } = Brushes.Gray;
    public override string ToString() => Name;
}
