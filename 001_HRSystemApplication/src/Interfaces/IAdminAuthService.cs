/*
 * Admin login by email and password, and lookup of one admin by id, each wrapped in a Result.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface IAdminAuthService
{
    Task<Result<AdminAuthResponseDto>> LoginAsync(string email, string password);
    Task<Result<AdminUserDto>> GetCurrentAdminAsync(Guid adminId);
}
