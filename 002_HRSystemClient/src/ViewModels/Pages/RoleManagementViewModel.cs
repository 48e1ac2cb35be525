/*
 * Backs a role management page by loading roles and grouped permissions from the role service,
 * filtering the role list by search text, and driving a create/edit dialog and a delete
 * confirmation dialog. LoadAsync fills Roles and FilteredRoles and caches the permission groups in
 * _allPermissionGroups. BuildPermissionCheckboxes turns that cache into checkbox groups each time
 * the editor is prepared. SaveRole reads the ticked checkboxes back as permission ids, assigns
 * them after creating or updating the role, then reloads. Deleting takes two steps: ConfirmDelete
 * stores the target id, and ExecuteDelete acts on it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages;

public partial class RoleManagementViewModel : ObservableObject, IRefreshable
{
    private readonly IRoleManagementService _roleService;
    private readonly ILogger<RoleManagementViewModel> _logger;
    private readonly INotificationService _notifications;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string _searchText = string.Empty;

    public ObservableCollection<RoleDto> Roles { get; } = new();
    public ObservableCollection<RoleDto> FilteredRoles { get; } = new();

    // Create/Edit Role
    [ObservableProperty] private bool _isEditorOpen;
    [ObservableProperty] private bool _isEditMode;
    [ObservableProperty] private string _editorTitle = "Create Role";
    [ObservableProperty] private string _roleName = string.Empty;
    [ObservableProperty] private string _roleDescription = string.Empty;
    [ObservableProperty] private bool _isSaving;
    [ObservableProperty] private string? _editorError;
    /// <summary>
    /// Null in create mode. SaveRole takes the update path only when IsEditMode is set and this
    /// holds a value.
    /// </summary>
    private Guid? _editingRoleId;

    public ObservableCollection<PermissionGroupViewModel> PermissionGroups { get; } = new();
    /// <summary>
    /// Cache from the last LoadAsync. Until a load succeeds it is the empty initial list, so the
    /// editor shows no permission groups.
    /// </summary>
    private List<PermissionGroupDto> _allPermissionGroups = new();

    // Delete Role
    [ObservableProperty] private bool _isDeleteConfirmOpen;
    [ObservableProperty] private string _deleteRoleName = string.Empty;
    /// <summary>
    /// Set by ConfirmDelete and read by ExecuteDelete.
    /// </summary>
    private Guid? _deleteRoleId;

    public RoleManagementViewModel(
        IRoleManagementService roleService,
        ILogger<RoleManagementViewModel> logger,
        INotificationService notifications)
    {
        _roleService = roleService;
        _logger = logger;
        _notifications = notifications;
        // Starts loading without awaiting. LoadAsync catches its own exceptions and resets
        // IsLoading, so the discarded task does not surface errors.
        _ = LoadAsync();
    }

    public async Task RefreshAsync() => await LoadAsync();

    public async Task LoadAsync()
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var roles = await _roleService.GetAllRolesAsync();
            // Both lists are cleared before refilling, so a null result leaves them empty rather
            // than stale. FilteredRoles is refilled with every role.
            Roles.Clear();
            FilteredRoles.Clear();
            if (roles != null)
            {
                foreach (var r in roles)
                {
                    Roles.Add(r);
                    FilteredRoles.Add(r);
                }
            }

            var permGroups = await _roleService.GetAllPermissionsGroupedAsync();
            // A null result becomes an empty list, so BuildPermissionCheckboxes then produces no
            // groups.
            _allPermissionGroups = permGroups ?? new List<PermissionGroupDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load roles");
            _notifications.ShowError("Roles", "Failed to load roles. Please try again.");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Called by the generated SearchText setter on each change. The search is trimmed, and
    /// matching ignores case on both Name and Description. For example, "  adm " becomes "adm" and
    /// matches a role named "Administrator". An empty or whitespace-only search shows every role.
    /// </summary>
    partial void OnSearchTextChanged(string value)
    {
        FilteredRoles.Clear();
        var search = value.Trim().ToLowerInvariant();
        foreach (var r in Roles)
        {
            if (string.IsNullOrEmpty(search)
                || r.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
                || (r.Description?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false))
                FilteredRoles.Add(r);
        }
    }

    [RelayCommand]
    private void OpenCreateRole()
    {
        _editingRoleId = null;
        IsEditMode = false;
        EditorTitle = "Create New Role";
        RoleName = string.Empty;
        RoleDescription = string.Empty;
        EditorError = null;
        // An empty selection leaves every checkbox unticked for a new role.
        BuildPermissionCheckboxes(new List<string>());
        IsEditorOpen = true;
    }

    [RelayCommand]
    private async Task OpenEditRole(RoleDto role)
    {
        _editingRoleId = role.Id;
        IsEditMode = true;
        EditorTitle = "Edit Role: " + role.Name;
        RoleName = role.Name;
        RoleDescription = role.Description ?? string.Empty;
        EditorError = null;

        try
        {
            // The role's permissions come back as permission key strings, which
            // BuildPermissionCheckboxes matches against PermissionKey. Saving, however, sends Ids.
            var rolePermissions = await _roleService.GetPermissionsByRoleIdAsync(role.Id);
            BuildPermissionCheckboxes(rolePermissions ?? new List<string>());
            // The editor opens only after the permissions load. If the call throws, the error is
            // shown and the dialog stays closed.
            IsEditorOpen = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load role permissions");
            _notifications.ShowError("Role", "Failed to load role permissions. Please try again.");
        }
    }

    [RelayCommand]
    private void CloseEditor() => IsEditorOpen = false;

    [RelayCommand]
    private async Task SaveRole()
    {
        // Validation runs before IsSaving is set, so a blank name never shows the saving state.
        if (string.IsNullOrWhiteSpace(RoleName))
        {
            _notifications.ShowError("Role", "Role name is required.");
            return;
        }

        IsSaving = true;
        EditorError = null;

        try
        {
            // The same trimmed CreateRoleDto serves both create and update.
            var dto = new CreateRoleDto(RoleName.Trim(), RoleDescription.Trim());

            if (IsEditMode && _editingRoleId.HasValue)
            {
                var updated = await _roleService.UpdateRoleAsync(_editingRoleId.Value, dto);
                if (updated == null)
                {
                    _notifications.ShowError("Role", "Failed to update role.");
                    // Returning inside try still runs finally, which clears IsSaving. The editor
                    // stays open so the user can retry.
                    return;
                }
                // Assign permissions
                var selectedPerms = GetSelectedPermissionIds();
                // When editing, the current selection is sent even if it is empty. The create path
                // below skips the call when nothing is ticked.
                await _roleService.AssignPermissionsAsync(_editingRoleId.Value, selectedPerms);
            }
            else
            {
                var created = await _roleService.CreateRoleAsync(dto);
                if (created == null)
                {
                    _notifications.ShowError("Role", "Failed to create role.");
                    return;
                }
                var selectedPerms = GetSelectedPermissionIds();
                if (selectedPerms.Count > 0)
                {
                    await _roleService.AssignPermissionsAsync(created.Id, selectedPerms);
                }
            }

            // IsEditMode still reflects the path taken, so the title and message match it.
            _notifications.ShowSuccess(
                IsEditMode ? "Role Updated" : "Role Created",
                $"\"{RoleName.Trim()}\" has been {(IsEditMode ? "updated" : "created")} successfully.");
            IsEditorOpen = false;
            // Reloading refreshes the role list after a save. The editor is closed first.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save role");
            _notifications.ShowError("Role", "An error occurred while saving.");
        }
        finally
        {
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void ConfirmDelete(RoleDto role)
    {
        // System roles are ignored, so the confirmation dialog never opens for them.
        if (role.IsSystemRole) return;
        _deleteRoleId = role.Id;
        DeleteRoleName = role.Name;
        IsDeleteConfirmOpen = true;
    }

    [RelayCommand]
    private async Task ExecuteDelete()
    {
        // Guards against running before any role has been chosen through ConfirmDelete.
        if (_deleteRoleId is null) return;
        try
        {
            await _roleService.DeleteRoleAsync(_deleteRoleId.Value);
            // The dialog closes only after a successful delete. On failure the exception is logged
            // and the dialog stays open.
            IsDeleteConfirmOpen = false;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to delete role");
        }
    }

    [RelayCommand]
    private void CancelDelete() => IsDeleteConfirmOpen = false;

    private void BuildPermissionCheckboxes(List<string> selectedKeys)
    {
        PermissionGroups.Clear();
        foreach (var group in _allPermissionGroups)
        {
            // Each permission becomes a checkbox item, ticked when its key is in selectedKeys. A
            // missing description falls back to the Action text.
            var items = group.Permissions.Select(p => new PermissionCheckItem
            {
                Id = p.Id,
                PermissionKey = p.PermissionKey,
                Action = p.Action,
                Description = p.Description ?? p.Action,
                IsSelected = selectedKeys.Contains(p.PermissionKey)
            }).ToList();

            // One expandable group is added per module, in the order the service returned them.
            PermissionGroups.Add(new PermissionGroupViewModel
            {
                Module = group.Module,
                Permissions = new ObservableCollection<PermissionCheckItem>(items)
            });
        }
    }

    /// <summary>
    /// Flattens all groups and collects the Ids of ticked items, which SaveRole passes to
    /// AssignPermissionsAsync.
    /// </summary>
    private List<Guid> GetSelectedPermissionIds()
    {
        return PermissionGroups
            .SelectMany(g => g.Permissions)
            .Where(p => p.IsSelected)
            .Select(p => p.Id)
            .ToList();
    }
}

/// <summary>Permission group for the grid checkbox UI.</summary>
public partial class PermissionGroupViewModel : ObservableObject
{
    [ObservableProperty] private string _module = string.Empty;
    [ObservableProperty] private bool _isExpanded = true;
    public ObservableCollection<PermissionCheckItem> Permissions { get; set; } = new();

    /// <summary>
    /// Sets every item in this group to the command parameter, ticking or unticking the whole
    /// module at once.
    /// </summary>
    [RelayCommand]
    private void ToggleAll(bool selectAll)
    {
        foreach (var p in Permissions)
            p.IsSelected = selectAll;
    }
}
