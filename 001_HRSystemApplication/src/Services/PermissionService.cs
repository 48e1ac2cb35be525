/*
 * Checks a user's permissions by building a "module.action" key and looking it up in that user's
 * permission list. The list comes from the permission repository and is cached per user for five
 * minutes. A grouped catalogue of all permissions is cached separately for thirty minutes, while
 * role lookups go straight to the repository. InvalidateUserCache drops one user's list so the
 * next check reloads it.
 */
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Permission management service implementation with caching
/// </summary>
public class PermissionService : IPermissionService
{
    private readonly IPermissionRepository _permissionRepository;
    private readonly IMemoryCache _memoryCache;
    private readonly ILogger<PermissionService> _logger;
    /// <summary>
    /// Each per-user entry is keyed as this prefix plus the user's Guid, so InvalidateUserCache
    /// must build the key the same way to hit the entry.
    /// </summary>
    private const string USER_PERMISSIONS_CACHE_PREFIX = "UserPermissions_";
    private const int CACHE_DURATION_MINUTES = 5;

    public PermissionService(
        IPermissionRepository permissionRepository,
        IMemoryCache memoryCache,
        ILogger<PermissionService> logger)
    {
        _permissionRepository = permissionRepository;
        _memoryCache = memoryCache;
        _logger = logger;
    }

    /// <summary>
    /// The match is exact string equality on the list, so module "Leave" and action "Approve"
    /// succeed only if the list holds "Leave.Approve" with the same casing.
    /// </summary>
    public async Task<bool> CheckPermissionAsync(Guid userId, string module, string action)
    {
        var permissions = await GetUserPermissionsAsync(userId);
        var requiredPermission = $"{module}.{action}";
        return permissions.Contains(requiredPermission);
    }

    public async Task<List<string>> GetUserPermissionsAsync(Guid userId)
    {
        var cacheKey = $"{USER_PERMISSIONS_CACHE_PREFIX}{userId}";

        // An entry that is present but holds null counts as a miss and is reloaded.
        if (_memoryCache.TryGetValue(cacheKey, out List<string>? cachedPermissions) && cachedPermissions != null)
        {
            return cachedPermissions;
        }

        var permissions = await _permissionRepository.GetUserPermissionsAsync(userId);

        // Expiry is absolute: the entry goes five minutes after it is stored, however often it is
        // read, so permission changes appear within that time even without InvalidateUserCache.
        var cacheOptions = new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(CACHE_DURATION_MINUTES)
        };
        _memoryCache.Set(cacheKey, permissions, cacheOptions);

        return permissions;
    }

    public Task<List<string>> GetUserRolesAsync(Guid userId)
    {
        return _permissionRepository.GetUserRolesAsync(userId);
    }

    public async Task<List<PermissionGroupDto>> GetAllPermissionsGroupedAsync()
    {
        var cacheKey = "AllPermissionsGrouped";

        if (_memoryCache.TryGetValue(cacheKey, out List<PermissionGroupDto>? cachedPermissions) && cachedPermissions != null)
        {
            return cachedPermissions;
        }

        _logger.LogInformation("Loading all permissions grouped by module");

        var permissions = await _permissionRepository.GetAllPermissionsAsync();

        // Groups are ordered by module name and items within each by action, so Employee
        // permissions Read and Create come out as Create then Read under Employee.
        var grouped = permissions
            .GroupBy(p => p.Module)
            .OrderBy(g => g.Key)
            .Select(g => new PermissionGroupDto(
                Module: g.Key,
                Permissions: g.Select(p => new PermissionItemDto(
                    Id: p.Id,
                    Module: p.Module,
                    Action: p.Action,
                    Description: p.Description,
                    PermissionKey: p.PermissionKey
                )).OrderBy(p => p.Action).ToList()
            ))
            .ToList();

        // InvalidateUserCache does not remove this shared entry, so catalogue changes can take up
        // to thirty minutes to appear.
        var cacheOptions = new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(30)
        };
        _memoryCache.Set(cacheKey, grouped, cacheOptions);

        return grouped;
    }

    public async Task<List<string>> GetPermissionsByRoleIdAsync(Guid roleId)
    {
        return await _permissionRepository.GetPermissionsByRoleIdAsync(roleId);
    }

    public void InvalidateUserCache(Guid userId)
    {
        var cacheKey = $"{USER_PERMISSIONS_CACHE_PREFIX}{userId}";
        _memoryCache.Remove(cacheKey);
        _logger.LogDebug("Invalidated permission cache for user {UserId}", userId);
    }
}
