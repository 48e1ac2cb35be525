/*
 * Signs in super admin accounts by email and password, returning an access token, a refresh token,
 * an expiry time and the admin's basic details, and looks up an admin by id. Login runs its checks
 * in a fixed order: blank input, account lookup, active flag, then password. Each failed check
 * returns a failed Result with a message instead of throwing. An unknown email and a wrong
 * password return the same message, and only the warning log shows which check failed.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Interfaces;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class AdminAuthService : IAdminAuthService
{
    private readonly ITenantUserRepository _tenantUserRepository;
    private readonly IPasswordHasher _passwordHasher;
    private readonly IJwtTokenGenerator _jwtTokenGenerator;
    private readonly ILogger<AdminAuthService> _logger;

    public AdminAuthService(
        ITenantUserRepository tenantUserRepository,
        IPasswordHasher passwordHasher,
        IJwtTokenGenerator jwtTokenGenerator,
        ILogger<AdminAuthService> logger)
    {
        _tenantUserRepository = tenantUserRepository;
        _passwordHasher = passwordHasher;
        _jwtTokenGenerator = jwtTokenGenerator;
        _logger = logger;
    }

    public async Task<Result<AdminAuthResponseDto>> LoginAsync(string email, string password)
    {
        _logger.LogInformation("Admin login attempt for email: {Email}", email);

        // Whitespace-only input counts as missing, so blank credentials are rejected before any
        // repository or hashing call.
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            return Result<AdminAuthResponseDto>.Failure("Email and password are required");
        }

        var admin = await _tenantUserRepository.GetSuperAdminByEmailAsync(email);
        if (admin == null)
        {
            _logger.LogWarning("Admin login failed: super admin not found - {Email}", email);
            return Result<AdminAuthResponseDto>.Failure("Invalid email or password");
        }

        // The active flag is checked before the password, so an inactive account gets this message
        // even when the supplied password is wrong.
        if (!admin.IsActive)
        {
            _logger.LogWarning("Admin login failed: account is inactive - {Email}", email);
            return Result<AdminAuthResponseDto>.Failure("Admin account is inactive");
        }

        if (!_passwordHasher.VerifyPassword(password, admin.PasswordHash))
        {
            _logger.LogWarning("Admin login failed: invalid password - {Email}", email);
            return Result<AdminAuthResponseDto>.Failure("Invalid email or password");
        }

        var accessToken = _jwtTokenGenerator.GenerateAdminAccessToken(admin.Id, admin.Email);
        var refreshToken = _jwtTokenGenerator.GenerateRefreshToken();
        // The expiry is computed here from the current UTC time and is not passed to the token
        // generator: a login at 09:00 UTC reports 17:00 UTC.
        var expiresAt = DateTime.UtcNow.AddHours(8);

        var userDto = new AdminUserDto(admin.Id, admin.Email, admin.FirstName, admin.LastName);
        var authResponse = new AdminAuthResponseDto(accessToken, refreshToken, expiresAt, userDto);

        _logger.LogInformation("Admin logged in successfully: {AdminId}", admin.Id);

        return Result<AdminAuthResponseDto>.Success(authResponse);
    }

    public async Task<Result<AdminUserDto>> GetCurrentAdminAsync(Guid adminId)
    {
        // Only a missing admin fails here, because no active-flag check is applied on this path.
        var admin = await _tenantUserRepository.GetSuperAdminByIdAsync(adminId);
        if (admin == null)
        {
            return Result<AdminUserDto>.Failure("Admin user not found");
        }

        return Result<AdminUserDto>.Success(new AdminUserDto(admin.Id, admin.Email, admin.FirstName, admin.LastName));
    }
}
