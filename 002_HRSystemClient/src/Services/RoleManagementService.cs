/*
 * Gives client-side access to the role and permission endpoints. Each method makes exactly one
 * call through IApiClient and returns the deserialized result. The routes sit under api/roles and
 * api/permissions, with Guid ids placed in the path.
 */
using System.Net.Http.Json;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

    public class RoleManagementService : IRoleManagementService
    {
        private readonly IApiClient _apiClient;

        public RoleManagementService(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task<List<RoleDto>> GetAllRolesAsync()
        {
            return await _apiClient.GetAsync<List<RoleDto>>("api/roles");
        }

        public async Task<RoleDto?> GetRoleByIdAsync(Guid id)
        {
            return await _apiClient.GetAsync<RoleDto>($"api/roles/{id}");
        }

        public async Task<RoleDto?> CreateRoleAsync(CreateRoleDto dto)
        {
            return await _apiClient.PostAsync<RoleDto>("api/roles", dto);
        }

        public async Task<RoleDto?> UpdateRoleAsync(Guid id, CreateRoleDto dto)
        {
            return await _apiClient.PutAsync<RoleDto>($"api/roles/{id}", dto);
        }

        public async Task<bool> DeleteRoleAsync(Guid id)
        {
            return await _apiClient.DeleteAsync($"api/roles/{id}");
        }

        /// <summary>
        /// Wraps the id list in AssignPermissionsDto and POSTs it to the role's permissions route,
        /// then reads the response as a RoleDto.
        /// </summary>
        public async Task<RoleDto?> AssignPermissionsAsync(Guid roleId, List<Guid> permissionIds)
        {
            var dto = new AssignPermissionsDto(permissionIds);
            return await _apiClient.PostAsync<RoleDto>($"api/roles/{roleId}/permissions", dto);
        }
        
        public async Task<List<PermissionGroupDto>?> GetAllPermissionsGroupedAsync()
        {
            return await _apiClient.GetAsync<List<PermissionGroupDto>>("api/permissions");
        }

        /// <summary>
        /// Returns the role's permissions as plain strings, unlike the grouped DTOs returned by
        /// GetAllPermissionsGroupedAsync.
        /// </summary>
        public async Task<List<string>?> GetPermissionsByRoleIdAsync(Guid roleId)
        {
            return await _apiClient.GetAsync<List<string>>($"api/permissions/role/{roleId}");
        }
    }
