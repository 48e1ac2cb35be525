/*
 * Defines bindable list items for role and access settings. EmployeeAccessItem copies an
 * EmployeeAccessDto through Apply, and AssignableRoleOption wraps one role. Both turn raw role
 * names into display text with SystemRoleTabViewModel.LocalizeRoleName, and their RefreshLocalized
 * methods derive that text again whenever they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages.Settings;

public partial class EmployeeAccessItem : ObservableObject
{
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private bool _hasLogin;

    public Guid EmployeeId { get; set; }
    public Guid? UserId { get; set; }
    public string EmployeeCode { get; set; }
    public string? DepartmentName { get; set; }
    public string Initials
    {
        get
        {
            // "Ana Maria Lopez" gives "AL", "ana" gives "A", and a blank name gives "?".
            var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "?";
            if (parts.Length == 1) return parts[0][..1].ToUpperInvariant();
            return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
        }
    }

    public static EmployeeAccessItem FromDto(EmployeeAccessDto dto)
    {
        var item = new EmployeeAccessItem();
        item.Apply(dto);
        return item;
    }

    /// <summary>
    /// Name is a plain property with no notification, so Initials is raised by hand at the end.
    /// RawRoleNames must be assigned before RefreshLocalized reads it. The spread syntax creates
    /// new lists instead of keeping the DTO's collections.
    /// </summary>
    public void Apply(EmployeeAccessDto dto)
    {
        EmployeeId = dto.EmployeeId;
        UserId = dto.UserId;
        Name = dto.EmployeeName;
        Email = dto.Email;
        EmployeeCode = dto.EmployeeCode;
        DepartmentName = dto.DepartmentName;
        HasLogin = dto.HasLogin;
        RoleIds = [.. dto.RoleIds];
        RawRoleNames = [.. dto.Roles];
        RefreshLocalized();
        OnPropertyChanged(nameof(Initials));
    }

    public void RefreshLocalized()
    {
        // With no roles, the text comes from the AssignRole_NoRole resource, or "No role" when
        // that resource is missing.
        RolesDisplay = RawRoleNames.Count > 0
            ? string.Join(", ", RawRoleNames.Select(SystemRoleTabViewModel.LocalizeRoleName))
            : (System.Windows.Application.Current?.TryFindResource("AssignRole_NoRole") as string ?? "No role");
    }

    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    [ObservableProperty] private string _rolesDisplay = string.Empty;
    public List<Guid> RoleIds { get; set; } = [];
    public List<string> RawRoleNames { get; set; } = [];
}

public partial class AssignableRoleOption : ObservableObject
{
    public Guid Id { get; set; }
    /// <summary>
    /// Localized from RawName on every read; RefreshLocalized raises the change so bindings read it
    /// again.
    /// </summary>
    public string Name => SystemRoleTabViewModel.LocalizeRoleName(RawName);
    [ObservableProperty] private bool _isSelected;
    public string RawName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    public void RefreshLocalized() => OnPropertyChanged(nameof(Name));
}

public partial class RoleFilterOption : ObservableObject
{
    public RoleFilterOption(Guid? roleId, string displayName)
    {
        RoleId = roleId;
        DisplayName = displayName;
    }

    public Guid? RoleId { get; }
    [ObservableProperty] private string _displayName = string.Empty;
}
