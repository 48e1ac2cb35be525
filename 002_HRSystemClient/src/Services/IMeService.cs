using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// Self-service profile operations for the logged-in user.
/// </summary>
public interface IMeService
{
    Task<MyProfileResponseDto?> GetMyProfileAsync();
    /// <summary>
    /// Update returns the same profile type as the read, and it may be null.
    /// </summary>
    Task<MyProfileResponseDto?> UpdateMyProfileAsync(UpdateMyProfileDto dto);
}
