/*
 * Handles sign-in, token renewal, sign-out and the current user and session lookups. The email,
 * phone and employee-code logins only find the user; AuthenticateUserAsync then checks the account
 * state and password, issues an access and refresh token pair, stores the refresh token and may
 * write an audit entry. RefreshTokenAsync swaps a valid refresh token for a new pair, and
 * LogoutAsync revokes one. Changes go to repositories first and are committed together through
 * IUnitOfWork.SaveChangesAsync near the end of each method. The tenant always comes from
 * ITenantProvider, and BuildTenantInfoAsync adds plan features and trial state to the responses.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Interfaces;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Authentication service implementation. طبقة الخدمة الوسطى للمصادقة.
/// Orchestrates authentication, token management, and user context. تنسق المصادقة، إدارة الرموز، وسياق المستخدم.
/// </summary>
public class AuthService : IAuthService
{
    private readonly IUserRepository _userRepository;
    private readonly IRefreshTokenRepository _refreshTokenRepository;
    private readonly IAuditLogRepository _auditLogRepository;
    private readonly IPasswordHasher _passwordHasher;
    private readonly IJwtTokenGenerator _jwtTokenGenerator;
    private readonly IPermissionService _permissionService;
    private readonly ITenantProvider _tenantProvider;
    private readonly ITenantRepository _tenantRepository;
    private readonly IPlanFeatureService _planFeatureService;
    /// <summary>
    /// Only the first SecuritySettings row is read; when there is none, a default-constructed
    /// instance supplies lockout, attempt and audit settings.
    /// </summary>
    private readonly IRepository<Domain.Entities.SecuritySettings> _securitySettingsRepository;
    private readonly ILogger<AuthService> _logger;
    private readonly IUnitOfWork _unitOfWork;

    public AuthService(
        IUserRepository userRepository,
        IRefreshTokenRepository refreshTokenRepository,
        IAuditLogRepository auditLogRepository,
        IPasswordHasher passwordHasher,
        IJwtTokenGenerator jwtTokenGenerator,
        IPermissionService permissionService,
        ITenantProvider tenantProvider,
        ITenantRepository tenantRepository,
        IPlanFeatureService planFeatureService,
        IRepository<Domain.Entities.SecuritySettings> securitySettingsRepository,
        ILogger<AuthService> logger,
        IUnitOfWork unitOfWork)
    {
        _userRepository = userRepository;
        _refreshTokenRepository = refreshTokenRepository;
        _auditLogRepository = auditLogRepository;
        _passwordHasher = passwordHasher;
        _jwtTokenGenerator = jwtTokenGenerator;
        _permissionService = permissionService;
        _tenantProvider = tenantProvider;
        _tenantRepository = tenantRepository;
        _planFeatureService = planFeatureService;
        _securitySettingsRepository = securitySettingsRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Authenticates a user using email or employee code, generates tokens. يصادق المستخدم باستخدام البريد الإلكتروني أو الكود الوظيفي، ينشئ الرموز.
    /// </summary>
    public async Task<Result<AuthResponseDto>> LoginAsync(string email, string password, string? ipAddress = null, string? userAgent = null)
    {
        _logger.LogInformation("Login attempt for email: {Email}", email);

        // Validate input
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            return Result<AuthResponseDto>.Failure("Email and password are required");
        }

        // Try to find user by email first, then by employee code
        var identifier = email.Trim();
        var user = await _userRepository.GetByEmailAsync(identifier);
        
        // If not found by email, try employee code
        if (user == null)
        {
            user = await _userRepository.GetByEmployeeCodeAsync(identifier);
        }
        
        if (user == null)
        {
            _logger.LogWarning("Login failed: User not found - {Email}", identifier);
            // The same generic message is returned for an unknown user and a wrong password, so
            // callers get one failure text for both cases.
            return Result<AuthResponseDto>.Failure("Invalid email or password");
        }

        return await AuthenticateUserAsync(user, password, ipAddress, userAgent);
    }

    /// <summary>
    /// Authenticates a user using phone number, generates tokens. يصادق المستخدم باستخدام رقم الهاتف، ينشئ الرموز.
    /// </summary>
    public async Task<Result<AuthResponseDto>> LoginWithPhoneAsync(string phoneNumber, string password, string? ipAddress = null, string? userAgent = null)
    {
        _logger.LogInformation("Login attempt for phone: {PhoneNumber}", phoneNumber);

        // Validate input
        if (string.IsNullOrWhiteSpace(phoneNumber) || string.IsNullOrWhiteSpace(password))
        {
            return Result<AuthResponseDto>.Failure("Phone number and password are required");
        }

        // The phone number is passed as received, without the trimming LoginAsync applies to its
        // identifier.
        var user = await _userRepository.GetByPhoneAsync(phoneNumber);
        
        if (user == null)
        {
            _logger.LogWarning("Login failed: User not found - {PhoneNumber}", phoneNumber);
            return Result<AuthResponseDto>.Failure("Invalid email or password");
        }

        return await AuthenticateUserAsync(user, password, ipAddress, userAgent);
    }

    /// <summary>
    /// Authenticates a user using employee code, generates tokens. يصادق المستخدم باستخدام الكود الوظيفي، ينشئ الرموز.
    /// </summary>
    public async Task<Result<AuthResponseDto>> LoginWithEmployeeCodeAsync(string employeeCode, string password, string? ipAddress = null, string? userAgent = null)
    {
        _logger.LogInformation("Login attempt for employee code: {EmployeeCode}", employeeCode);

        // Validate input
        if (string.IsNullOrWhiteSpace(employeeCode) || string.IsNullOrWhiteSpace(password))
        {
            return Result<AuthResponseDto>.Failure("Employee code and password are required");
        }

        // The employee code is also passed without trimming; the lookup gets exactly what the
        // caller sent.
        var user = await _userRepository.GetByEmployeeCodeAsync(employeeCode);
        
        if (user == null)
        {
            _logger.LogWarning("Login failed: User not found - {EmployeeCode}", employeeCode);
            return Result<AuthResponseDto>.Failure("Invalid email or password");
        }

        return await AuthenticateUserAsync(user, password, ipAddress, userAgent);
    }

    /// <summary>
    /// Common authentication logic for all login methods. منطق المصادقة المشترك لجميع طرق تسجيل الدخول.
    /// </summary>
    private async Task<Result<AuthResponseDto>> AuthenticateUserAsync(User user, string password, string? ipAddress, string? userAgent)
    {
        // Settings are loaded before any check because the password-failure branch needs
        // MaxLoginAttempts and LockoutDurationMinutes.
        var settings = await _securitySettingsRepository.GetAllAsync();
        var securitySettings = settings.FirstOrDefault() ?? new Domain.Entities.SecuritySettings();

        // Check if user is active
        if (!user.IsActive)
        {
            _logger.LogWarning("Login failed: User is inactive - {UserId}", user.Id);
            return Result<AuthResponseDto>.Failure("User account is inactive");
        }

        // Check if user is locked out
        if (user.IsLockedOut())
        {
            _logger.LogWarning("Login failed: User is locked out - {UserId}", user.Id);
            return Result<AuthResponseDto>.Failure(
                $"Account is locked until {user.LockoutEnd:yyyy-MM-dd HH:mm:ss}");
        }

        // Verify password
        if (!_passwordHasher.VerifyPassword(password, user.PasswordHash))
        {
            // The failed attempt is saved at once because this branch returns early; without the
            // save, the shared SaveChangesAsync at the end is never reached and the attempt count
            // would not persist.
            user.RecordFailedLoginAttempt(securitySettings.MaxLoginAttempts, securitySettings.LockoutDurationMinutes);
            await _userRepository.UpdateAsync(user);
            await _unitOfWork.SaveChangesAsync();
            
            _logger.LogWarning("Login failed: Invalid password - {UserId}", user.Id);
            return Result<AuthResponseDto>.Failure("Invalid email or password");
        }

        // Record successful login
        user.RecordSuccessfulLogin();

        // Get user roles and permissions
        var tenantId = _tenantProvider.GetCurrentTenantId();
        var roles = await _permissionService.GetUserRolesAsync(user.Id);
        var permissions = await _permissionService.GetUserPermissionsAsync(user.Id);

        // Generate tokens
        var accessToken = _jwtTokenGenerator.GenerateAccessToken(user.Id, tenantId, roles, permissions, user.EmployeeId);
        var refreshToken = _jwtTokenGenerator.GenerateRefreshToken();
        // The expiry sent to the client is computed here, separately from the token generator: 15
        // minutes after UtcNow.
        var expiresAt = DateTime.UtcNow.AddMinutes(15); // 15 minutes access token

        // Save refresh token
        var refreshTokenEntity = new RefreshToken
        {
            UserId = user.Id,
            Token = refreshToken,
            ExpiresAt = DateTime.UtcNow.AddDays(7), // 7 days refresh token
            IpAddress = ipAddress,
            UserAgent = userAgent
        };
        await _refreshTokenRepository.AddAsync(refreshTokenEntity);

        // Log audit if enabled
        if (securitySettings.AuditLogging)
        {
            var auditLog = new Domain.Entities.AuditLog
            {
                UserId = user.Id,
                Action = "Login",
                Entity = "User",
                EntityId = user.Id,
                Details = "User logged in successfully",
                IpAddress = ipAddress,
                UserAgent = userAgent,
                Timestamp = DateTime.UtcNow
            };
            await _auditLogRepository.AddAsync(auditLog);
        }

        await _userRepository.UpdateAsync(user);

        _logger.LogInformation("User logged in successfully: {UserId}", user.Id);

        var userDto = new UserDto(user.Id, user.Email, user.PhoneNumber, user.EmployeeCode, user.IsActive, roles, permissions);
        // The tenant info may be null if the tenant is missing or its lookup fails; the login
        // still succeeds.
        var tenantInfo = await BuildTenantInfoAsync(tenantId);
        
        var response = new AuthResponseDto(accessToken, refreshToken, expiresAt, userDto, tenantInfo);
        
        // One commit saves the login state on the user, the new refresh token and any audit entry
        // together.
        await _unitOfWork.SaveChangesAsync();
        
        return Result<AuthResponseDto>.Success(response);
    }

    /// <summary>
    /// Refreshes the access token using a valid refresh token. يجدد الرمز المميز للوصول باستخدام رمز التحديث الصالح.
    /// </summary>
    public async Task<Result<AuthResponseDto>> RefreshTokenAsync(string refreshToken, string? ipAddress = null, string? userAgent = null)
    {
        _logger.LogInformation("Refresh token request");

        // Validate input
        if (string.IsNullOrWhiteSpace(refreshToken))
        {
            return Result<AuthResponseDto>.Failure("Refresh token is required");
        }

        var tokenEntity = await _refreshTokenRepository.GetByTokenAsync(refreshToken);

        // Unknown tokens and tokens whose IsValid is false are refused with the same message.
        if (tokenEntity == null || !tokenEntity.IsValid)
        {
            _logger.LogWarning("Refresh token invalid or expired");
            return Result<AuthResponseDto>.Failure("Invalid or expired refresh token");
        }

        // The user comes from the token's User navigation, not from a separate lookup.
        var user = tokenEntity.User;

        // Check if user is still active
        if (!user.IsActive)
        {
            _logger.LogWarning("Refresh failed: User is inactive - {UserId}", user.Id);
            return Result<AuthResponseDto>.Failure("User account is inactive");
        }

        // Revoke old refresh token
        tokenEntity.Revoke();

        // Get user roles and permissions
        var tenantId = _tenantProvider.GetCurrentTenantId();
        var roles = await _permissionService.GetUserRolesAsync(user.Id);
        var permissions = await _permissionService.GetUserPermissionsAsync(user.Id);

        // Generate new tokens
        var newAccessToken = _jwtTokenGenerator.GenerateAccessToken(user.Id, tenantId, roles, permissions, user.EmployeeId);
        var newRefreshToken = _jwtTokenGenerator.GenerateRefreshToken();
        var expiresAt = DateTime.UtcNow.AddMinutes(15);

        // Save new refresh token
        var newRefreshTokenEntity = new RefreshToken
        {
            UserId = user.Id,
            Token = newRefreshToken,
            ExpiresAt = DateTime.UtcNow.AddDays(7),
            IpAddress = ipAddress,
            UserAgent = userAgent
        };
        // The new token and the revoked old one are staged together and committed by the single
        // SaveChangesAsync below.
        await _refreshTokenRepository.AddAsync(newRefreshTokenEntity);
        await _refreshTokenRepository.UpdateAsync(tokenEntity);

        _logger.LogInformation("Token refreshed successfully: {UserId}", user.Id);

        var userDto = new UserDto(user.Id, user.Email, user.PhoneNumber, user.EmployeeCode, user.IsActive, roles, permissions);
        var tenantInfo = await BuildTenantInfoAsync(tenantId);
        
        var response = new AuthResponseDto(newAccessToken, newRefreshToken, expiresAt, userDto, tenantInfo);
        
        await _unitOfWork.SaveChangesAsync();
        
        return Result<AuthResponseDto>.Success(response);
    }

    /// <summary>
    /// Logs out a user by revoking their refresh token. يسجل خروج المستخدم عن طريق إلغاء رمز التحديث الخاص به.
    /// </summary>
    public async Task<Result<bool>> LogoutAsync(Guid userId, string refreshToken)
    {
        _logger.LogInformation("Logout request: {UserId}", userId);

        // Validate input
        if (userId == Guid.Empty)
        {
            return Result<bool>.Failure("User ID cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(refreshToken))
        {
            return Result<bool>.Failure("Refresh token is required");
        }

        // Find and revoke the refresh token
        var tokenEntity = await _refreshTokenRepository.GetByTokenAsync(refreshToken);
        // The token is revoked only when it belongs to the given user; otherwise nothing is
        // revoked, yet the method still audits and reports success.
        if (tokenEntity != null && tokenEntity.UserId == userId)
        {
            tokenEntity.Revoke();
            await _refreshTokenRepository.UpdateAsync(tokenEntity);
        }

        // Log audit if enabled
        var settings = await _securitySettingsRepository.GetAllAsync();
        var securitySettings = settings.FirstOrDefault() ?? new Domain.Entities.SecuritySettings();
        
        if (securitySettings.AuditLogging)
        {
            var auditLog = new Domain.Entities.AuditLog
            {
                UserId = userId,
                Action = "Logout",
                Entity = "User",
                EntityId = userId,
                Details = "User logged out",
                Timestamp = DateTime.UtcNow
            };
            await _auditLogRepository.AddAsync(auditLog);
        }

        _logger.LogInformation("User logged out successfully: {UserId}", userId);
        
        // The commit covers both the revocation and the audit entry.
        await _unitOfWork.SaveChangesAsync();
        
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// Gets the current authenticated user information. يحصل على معلومات المستخدم المصادق الحالي.
    /// </summary>
    public async Task<Result<UserDto>> GetCurrentUserAsync(Guid userId)
    {
        // Roles and permissions are loaded fresh from the permission service rather than read from
        // the token.
        var user = await _userRepository.GetByIdAsync(userId);
        if (user == null)
        {
            return Result<UserDto>.Failure("User not found");
        }

        var roles = await _permissionService.GetUserRolesAsync(user.Id);
        var permissions = await _permissionService.GetUserPermissionsAsync(user.Id);

        var userDto = new UserDto(user.Id, user.Email, user.PhoneNumber, user.EmployeeCode, user.IsActive, roles, permissions);
        
        await _unitOfWork.SaveChangesAsync();
        
        return Result<UserDto>.Success(userDto);
    }

    /// <summary>
    /// Gets the current session information including tenant details. يحصل على معلومات الجلسة الحالية بما في ذلك تفاصيل المستأجر.
    /// </summary>
    public async Task<Result<CurrentSessionDto>> GetCurrentSessionAsync(Guid userId)
    {
        // The user lookup is reused, so a missing user fails the session call with that method's
        // error text.
        var userResult = await GetCurrentUserAsync(userId);
        if (!userResult.IsSuccess)
        {
            return Result<CurrentSessionDto>.Failure(userResult.Error ?? "User not found");
        }

        // The tenant info may be null here as well, and the session is still returned.
        var tenantId = _tenantProvider.GetCurrentTenantId();
        var tenantInfo = await BuildTenantInfoAsync(tenantId);

        return Result<CurrentSessionDto>.Success(new CurrentSessionDto(userResult.Data!, tenantInfo));
    }

    /// <summary>
    /// Validates a JWT token. يتحقق من صحة الرمز المميز JWT.
    /// </summary>
    public Task<Result<bool>> ValidateTokenAsync(string token)
    {
        // The call always returns Success; whether the token is valid is carried in Data, which is
        // false when ValidateToken returns null.
        var principal = _jwtTokenGenerator.ValidateToken(token);
        return Task.FromResult(Result<bool>.Success(principal != null));
    }

    /// <summary>
    /// Builds tenant information DTO from tenant entity. يبني كائن نقل بيانات معلومات المستأجر من كيان المستأجر.
    /// </summary>
    private async Task<TenantInfoDto?> BuildTenantInfoAsync(Guid tenantId)
    {
        // Any exception in the tenant lookup is logged and turned into null, so a tenant problem
        // never fails a login, refresh or session call.
        try
        {
            var tenant = await _tenantRepository.GetByIdAsync(tenantId);
            if (tenant == null)
            {
                return null;
            }

            var features = await _planFeatureService.GetTenantPlanFeaturesAsync(tenant.Id);
            // The days remaining are computed only while a trial is active; otherwise that field
            // is null.
            var inTrial = Common.TrialDefaults.IsActiveTrial(tenant);
            return new TenantInfoDto(
                tenant.Id,
                tenant.Name,
                tenant.Domain,
                features,
                tenant.ExpireDate,
                inTrial,
                inTrial ? Common.TrialDefaults.GetDaysRemaining(tenant) : null);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to fetch tenant info for response");
            return null;
        }
    }
}
