/*
 * Manages roles and the permissions linked to them, turning each call into a Result that carries
 * either a RoleDto or an error message. Each public method follows the same order: log, validate
 * input, load the role through the role repository, change it, send a notification, then call the
 * unit of work's SaveChangesAsync just before returning success. Validation and lookup failures
 * return a Failure Result before SaveChangesAsync is reached. Unexpected exceptions are logged and
 * rethrown rather than turned into a Failure. Notification errors are logged and swallowed by
 * NotifyAsync, so they never stop the main operation.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Application.DTOs;
using HRSystem.Application.Common;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Service for managing roles and role permissions
/// </summary>
public class RoleService : IRoleService
{
    /// <summary>
    /// Serves both role queries and permission lookups, including the bulk permission replacement
    /// used by create-from-template and assignment.
    /// </summary>
    private readonly IRoleRepository _roleRepository;
    private readonly INotificationService _notificationService;
    private readonly ILogger<RoleService> _logger;
    /// <summary>
    /// Shared commit point: each successful public method ends with its SaveChangesAsync call.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public RoleService(
        IRoleRepository roleRepository,
        INotificationService notificationService,
        ILogger<RoleService> logger,
        IUnitOfWork unitOfWork)
    {
        _roleRepository = roleRepository;
        _notificationService = notificationService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Get all roles with their permissions
    /// </summary>
    public async Task<Result<List<RoleDto>>> GetAllAsync()
    {
        _logger.LogInformation("Getting all roles");

        try
        {
            var roles = await _roleRepository.GetAllWithPermissionsAsync();
            
            // Permission keys per role are cleaned up: links with no loaded Permission are
            // dropped, then blank keys, then duplicates. For example, the keys "a", "a" and " "
            // become just "a".
            var roleDtos = roles.Select(r => new RoleDto(
                r.Id,
                r.Name,
                r.Description,
                r.IsSystemRole,
                r.RolePermissions
                    .Where(rp => rp.Permission != null)
                    .Select(rp => rp.Permission!.PermissionKey)
                    .Where(key => !string.IsNullOrWhiteSpace(key))
                    .Distinct()
                    .ToList()
            )).ToList();

            // Runs on this read path too, so any changes already pending in the unit of work are
            // committed here.
            await _unitOfWork.SaveChangesAsync();
            return Result<List<RoleDto>>.Success(roleDtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all roles");
            throw;
        }
    }

    /// <summary>
    /// Get a specific role by ID
    /// </summary>
    public async Task<Result<RoleDto>> GetByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting role: {RoleId}", id);

        try
        {
            var role = await _roleRepository.GetByIdWithPermissionsAsync(id);
            
            if (role == null)
            {
                return Result<RoleDto>.Failure($"Role with ID {id} not found");
            }

            // Keys are taken in link order, without the null, blank or duplicate filtering that
            // GetAllAsync applies.
            var roleDto = new RoleDto(
                role.Id,
                role.Name,
                role.Description,
                role.IsSystemRole,
                role.RolePermissions.Select(rp => rp.Permission.PermissionKey).ToList()
            );

            await _unitOfWork.SaveChangesAsync();
            return Result<RoleDto>.Success(roleDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting role: {RoleId}", id);
            throw;
        }
    }

    /// <summary>
    /// Create a new role with optional permissions
    /// </summary>
    public async Task<Result<RoleDto>> CreateAsync(CreateRoleDto dto)
    {
        _logger.LogInformation("Creating role: {RoleName}", dto.Name);

        try
        {
            if (string.IsNullOrWhiteSpace(dto.Name))
            {
                return Result<RoleDto>.Failure("Role name is required");
            }

            // An explicit empty Guid is rejected separately from an absent template id, which
            // simply means no cloning.
            if (dto.TemplateRoleId.HasValue && dto.TemplateRoleId.Value == Guid.Empty)
            {
                return Result<RoleDto>.Failure("Template role ID cannot be empty");
            }

            // The template's existence is checked before the new role is added, so a missing
            // template stops creation before anything is written.
            if (dto.TemplateRoleId.HasValue)
            {
                var templateRole = await _roleRepository.GetByIdWithPermissionsAsync(dto.TemplateRoleId.Value);
                if (templateRole is null)
                {
                    return Result<RoleDto>.Failure($"Template role with ID {dto.TemplateRoleId.Value} not found");
                }
            }

            // Without an id to exclude, any existing role with this name blocks creation.
            if (await _roleRepository.NameExistsAsync(dto.Name))
            {
                return Result<RoleDto>.Failure($"Role '{dto.Name}' already exists");
            }

            // Roles created here are never system roles, so UpdateAsync and DeleteAsync will
            // accept them later.
            var role = new Role
            {
                Name = dto.Name,
                Description = dto.Description,
                IsSystemRole = false
            };

            // The role is added before cloning because the cloned links use role.Id.
            await _roleRepository.AddAsync(role);

            if (dto.TemplateRoleId.HasValue)
            {
                // Clones only the PermissionId of each template link, re-pointed at the new role.
                // A template with no permissions leaves the new role with none.
                var templateRole = await _roleRepository.GetByIdWithPermissionsAsync(dto.TemplateRoleId.Value);
                if (templateRole != null && templateRole.RolePermissions.Any())
                {
                    var clonedPermissions = templateRole.RolePermissions
                        .Select(rp => new RolePermission
                        {
                            RoleId = role.Id,
                            PermissionId = rp.PermissionId
                        })
                        .ToList();

                    await _roleRepository.ReplacePermissionsAsync(role.Id, clonedPermissions);
                    _logger.LogInformation(
                        "Cloned {Count} permissions from template role {TemplateRoleId} to new role {RoleId}",
                        clonedPermissions.Count,
                        dto.TemplateRoleId.Value,
                        role.Id);
                }
            }

            _logger.LogInformation("Role created successfully: {RoleId}", role.Id);

            await NotifyAsync("Role Created", $"Role '{role.Name}' has been created.", HRSystem.Domain.Enums.NotificationType.Permission, role.Id, "Role");

            // Reloading picks up the permission links and their Permission entities, which the DTO
            // below needs for its keys. The null-forgiving operator assumes the role just added
            // can be found.
            role = await _roleRepository.GetByIdWithPermissionsAsync(role.Id);

            var roleDto = new RoleDto(
                role!.Id,
                role.Name,
                role.Description,
                role.IsSystemRole,
                role.RolePermissions.Select(rp => rp.Permission.PermissionKey).ToList()
            );

            await _unitOfWork.SaveChangesAsync();
            return Result<RoleDto>.Success(roleDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating role: {RoleName}", dto.Name);
            throw;
        }
    }

    /// <summary>
    /// Update an existing role
    /// </summary>
    public async Task<Result<RoleDto>> UpdateAsync(Guid id, CreateRoleDto dto)
    {
        _logger.LogInformation("Updating role: {RoleId}", id);

        try
        {
            // Checks run in this order: id, existence, system flag, then name. A system role
            // therefore gets "cannot be modified" even when the new name is blank.
            if (id == Guid.Empty)
            {
                return Result<RoleDto>.Failure("Role ID cannot be empty");
            }

            var role = await _roleRepository.GetByIdWithPermissionsAsync(id);
            
            if (role == null)
            {
                return Result<RoleDto>.Failure($"Role with ID {id} not found");
            }

            if (role.IsSystemRole)
            {
                return Result<RoleDto>.Failure("System roles cannot be modified");
            }

            if (string.IsNullOrWhiteSpace(dto.Name))
            {
                return Result<RoleDto>.Failure("Role name is required");
            }

            // Passing id excludes this role from the name check, so keeping its current name
            // passes.
            if (await _roleRepository.NameExistsAsync(dto.Name, id))
            {
                return Result<RoleDto>.Failure($"Role '{dto.Name}' already exists");
            }

            // Only Name and Description change. Permissions are left as they are, and the DTO is
            // built from the links loaded above.
            role.Name = dto.Name;
            role.Description = dto.Description;

            await _roleRepository.UpdateAsync(role);

            _logger.LogInformation("Role updated successfully: {RoleId}", id);

            await NotifyAsync("Role Updated", $"Role '{role.Name}' has been updated.", HRSystem.Domain.Enums.NotificationType.Permission, role.Id, "Role");

            var roleDto = new RoleDto(
                role.Id,
                role.Name,
                role.Description,
                role.IsSystemRole,
                role.RolePermissions.Select(rp => rp.Permission.PermissionKey).ToList()
            );

            await _unitOfWork.SaveChangesAsync();
            return Result<RoleDto>.Success(roleDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating role: {RoleId}", id);
            throw;
        }
    }

    /// <summary>
    /// Delete a role
    /// </summary>
    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        _logger.LogInformation("Deleting role: {RoleId}", id);

        try
        {
            if (id == Guid.Empty)
            {
                return Result<bool>.Failure("Role ID cannot be empty");
            }

            // Loaded with its user links so the assignment check below can see them.
            var role = await _roleRepository.GetByIdWithUsersAsync(id);
            
            if (role == null)
            {
                return Result<bool>.Failure($"Role with ID {id} not found");
            }

            if (role.IsSystemRole)
            {
                return Result<bool>.Failure("System roles cannot be deleted");
            }

            // A role still assigned to any user is refused. Users must be unassigned first.
            if (role.UserRoles.Any())
            {
                return Result<bool>.Failure("Cannot delete role that is assigned to users");
            }

            await _roleRepository.DeleteAsync(role);

            _logger.LogInformation("Role deleted successfully: {RoleId}", id);

            // No related entity id is passed, because the role has just been deleted.
            await NotifyAsync("Role Deleted", $"Role '{role.Name}' has been deleted.", HRSystem.Domain.Enums.NotificationType.Permission);

            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting role: {RoleId}", id);
            throw;
        }
    }

    /// <summary>
    /// Assign permissions to a role (replaces existing permissions)
    /// </summary>
    public async Task<Result<RoleDto>> AssignPermissionsAsync(Guid roleId, AssignPermissionsDto dto)
    {
        _logger.LogInformation("Assigning permissions to role: {RoleId}", roleId);

        try
        {
            if (roleId == Guid.Empty)
            {
                return Result<RoleDto>.Failure("Role ID cannot be empty");
            }

            // An empty list passes these checks and is handed on as an empty replacement set.
            if (dto.PermissionIds == null)
            {
                return Result<RoleDto>.Failure("Permission IDs cannot be null");
            }

            if (dto.PermissionIds.Any(id => id == Guid.Empty))
            {
                return Result<RoleDto>.Failure("Permission IDs cannot contain empty values");
            }

            var role = await _roleRepository.GetByIdWithPermissionsAsync(roleId);
            
            if (role == null)
            {
                return Result<RoleDto>.Failure($"Role with ID {roleId} not found");
            }

            // Validate that all permissions exist
            var permissions = await _roleRepository.GetPermissionsByIdsAsync(dto.PermissionIds);
            // Every requested id must match a returned permission. For example, if three ids are
            // sent and only two are found, nothing is replaced and a Failure is returned.
            if (permissions.Count != dto.PermissionIds.Count)
            {
                return Result<RoleDto>.Failure("One or more permissions not found");
            }

            // Links are built from the permissions the repository returned, not from the raw input
            // ids.
            var rolePermissions = permissions
                .Select(p => new RolePermission
                {
                    RoleId = role.Id,
                    PermissionId = p.Id
                })
                .ToList();

            await _roleRepository.ReplacePermissionsAsync(roleId, rolePermissions);

            // Reload to get updated permissions
            role = await _roleRepository.GetByIdWithPermissionsAsync(roleId);

            var roleDto = new RoleDto(
                role!.Id,
                role.Name,
                role.Description,
                role.IsSystemRole,
                role.RolePermissions.Select(rp => rp.Permission.PermissionKey).ToList()
            );

            _logger.LogInformation("Permissions assigned successfully to role: {RoleId}", roleId);

            await NotifyAsync("Permissions Assigned", $"Permissions have been assigned to role '{role.Name}'.", HRSystem.Domain.Enums.NotificationType.Permission, role.Id, "Role");

            await _unitOfWork.SaveChangesAsync();
            return Result<RoleDto>.Success(roleDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error assigning permissions to role: {RoleId}", roleId);
            throw;
        }
    }

    /// <summary>
    /// Best-effort helper. It passes userId (null by default) and the related entity fields on to
    /// the notification service. Any exception it meets is logged by title and not rethrown.
    /// </summary>
    private async Task NotifyAsync(
        string title,
        string message,
        HRSystem.Domain.Enums.NotificationType type,
        Guid? relatedEntityId = null,
        string? relatedEntityType = null,
        Guid? userId = null)
    {
        try
        {
            await _notificationService.CreateAsync(new HRSystem.Application.DTOs.Notification.CreateNotificationDto(
                userId,
                title,
                message,
                type,
                null,
                relatedEntityType,
                relatedEntityId));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create notification: {Title}", title);
        }
    }
}
