/*
 * Manages login accounts: it reads and lists users, creates, updates and deletes them, changes and
 * resets passwords, unlocks and activates accounts, and links logins and roles to employees. Each
 * public method validates its input and returns Result.Failure for bad input or missing records
 * instead of throwing. It then loads the user through the user repository, changes the entity and
 * stages it with AddAsync or UpdateAsync. Password changes and deletions also revoke refresh
 * tokens through the token repository. Every public method that reaches its success path calls
 * SaveChangesAsync once on the shared unit of work, and any exception is logged and rethrown
 * unchanged, so callers must handle both Result failures and exceptions.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Service for user management operations.
/// </summary>
public class UserService : IUserService
{
    /// <summary>
    /// Collaborators are set once by the constructor, and no method reassigns them. The user,
    /// permission, role, employee and refresh token repositories supply data, while the hasher and
    /// policy service handle passwords.
    /// </summary>
    private IUserRepository _userRepository;
    private IPasswordHasher _passwordHasher;
    private IPermissionRepository _permissionRepository;
    private IRoleRepository _roleRepository;
    private IPasswordPolicyService _passwordPolicyService;
    private IRefreshTokenRepository _refreshTokenRepository;
    private ILogger<UserService> _logger;
    private IEmployeeRepository _employeeRepository;
    /// <summary>
    /// Shared unit of work. Each public method calls SaveChangesAsync on it once, just before
    /// returning success, so the commit happens only on the success path.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public UserService(
        IUserRepository userRepository,
        IPasswordHasher passwordHasher,
        IPermissionRepository permissionRepository,
        IRoleRepository roleRepository,
        IPasswordPolicyService passwordPolicyService,
        IRefreshTokenRepository refreshTokenRepository,
        ILogger<UserService> logger,
        IUnitOfWork unitOfWork,
        IEmployeeRepository employeeRepository)
    {
        _userRepository = userRepository;
        _passwordHasher = passwordHasher;
        _permissionRepository = permissionRepository;
        _roleRepository = roleRepository;
        _passwordPolicyService = passwordPolicyService;
        _refreshTokenRepository = refreshTokenRepository;
        _logger = logger;
        _employeeRepository = employeeRepository;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// A missing user is returned as a Failure, not an exception. Roles and permissions are read by
    /// id from the permission repository rather than taken from user.UserRoles.
    /// </summary>
    public async Task<Result<UserDetailsDto>> GetByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting user: {UserId}", id);

        try
        {
            var user = await _userRepository.GetByIdAsync(id);
            if (user == null)
            {
                return Result<UserDetailsDto>.Failure($"User with ID {id} not found");
            }

            var roles = await _permissionRepository.GetUserRolesAsync(id);
            var permissions = await _permissionRepository.GetUserPermissionsAsync(id);

            await _unitOfWork.SaveChangesAsync();
            return Result<UserDetailsDto>.Success(MapToDetailsDto(user, roles, permissions));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting user: {UserId}", id);
            throw;
        }
    }

    /// <summary>
    /// Filtering happens in GetAllUsersWithRolesAsync. This method only counts and pages that list,
    /// so totalCount covers all matches, not just the returned page.
    /// </summary>
    public async Task<Result<PagedResult<UserListDto>>> GetPagedAsync(UserFilterDto filter)
    {
        _logger.LogInformation("Getting paged users");

        try
        {
            var allUsers = await GetAllUsersWithRolesAsync(filter);

            var totalCount = allUsers.Count;
            // Page is used as given. With Page 3 and PageSize 10, Skip(20) yields the 21st to 30th
            // matching users.
            var users = allUsers
                .Skip((filter.Page - 1) * filter.PageSize)
                .Take(filter.PageSize)
                .ToList();

            var result = new PagedResult<UserListDto>(users, totalCount, filter.Page, filter.PageSize);
            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<UserListDto>>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting paged users");
            throw;
        }
    }

    /// <summary>
    /// Validation runs in a fixed order and stops at the first failure: email and password
    /// presence, password policy, employee id, role ids, then email uniqueness. The repository is
    /// queried only for input that passed every earlier check.
    /// </summary>
    public async Task<Result<UserDetailsDto>> CreateAsync(CreateUserDto dto)
    {
        _logger.LogInformation("Creating user: {Email}", dto.Email);

        try
        {
            // Validate input
            if (string.IsNullOrWhiteSpace(dto.Email))
            {
                return Result<UserDetailsDto>.Failure("Email is required");
            }

            if (string.IsNullOrWhiteSpace(dto.Password))
            {
                return Result<UserDetailsDto>.Failure("Password is required");
            }

            // Validate password
            var passwordValidation = _passwordPolicyService.ValidatePassword(dto.Password);
            // The policy service's own Error text is passed back unchanged.
            if (!passwordValidation.IsSuccess)
            {
                return Result<UserDetailsDto>.Failure(passwordValidation.Error!);
            }

            // Validate EmployeeId if provided
            if (dto.EmployeeId != null)
            {
                // A supplied EmployeeId must be a real id. Null means the login is not linked to
                // an employee, while Guid.Empty is rejected.
                if (dto.EmployeeId == Guid.Empty)
                {
                    return Result<UserDetailsDto>.Failure("Employee ID cannot be empty");
                }
            }

            // Validate RoleIds
            if (dto.RoleIds == null)
            {
                // An empty list is allowed and creates a user with no roles. Only null, or a list
                // with a Guid.Empty entry, fails.
                return Result<UserDetailsDto>.Failure("Role IDs cannot be null");
            }

            if (dto.RoleIds.Any(id => id == Guid.Empty))
            {
                return Result<UserDetailsDto>.Failure("Role IDs cannot contain empty values");
            }

            // Check if user already exists
            var existingUser = await _userRepository.GetByEmailAsync(dto.Email);
            // Uniqueness is checked before the User is built, so a duplicate email is rejected
            // before any hashing is done.
            if (existingUser != null)
            {
                return Result<UserDetailsDto>.Failure($"User with email '{dto.Email}' already exists");
            }

            // Create user
            var user = new User
            {
                Email = dto.Email,
                PasswordHash = _passwordHasher.HashPassword(dto.Password),
                PhoneNumber = dto.PhoneNumber,
                EmployeeCode = dto.EmployeeCode,
                EmployeeId = dto.EmployeeId,
                IsActive = true
            };

            // The user is staged first. Role links are added afterwards using user.Id, and the
            // entity is staged again with UpdateAsync, but only when at least one role id was
            // given.
            await _userRepository.AddAsync(user);

            // Assign roles
            if (dto.RoleIds.Count > 0)
            {
                foreach (var roleId in dto.RoleIds)
                {
                    user.UserRoles.Add(new UserRole
                    {
                        UserId = user.Id,
                        RoleId = roleId
                    });
                }
                await _userRepository.UpdateAsync(user);
            }

            var roles = await _permissionRepository.GetUserRolesAsync(user.Id);
            var permissions = await _permissionRepository.GetUserPermissionsAsync(user.Id);

            _logger.LogInformation("User created successfully: {UserId}", user.Id);
            await _unitOfWork.SaveChangesAsync();
            return Result<UserDetailsDto>.Success(MapToDetailsDto(user, roles, permissions));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating user: {Email}", dto.Email);
            throw;
        }
    }

    /// <summary>
    /// Full replacement update: email, phone, employee code, active flag, employee link and the
    /// whole role set are overwritten with whatever the dto holds.
    /// </summary>
    public async Task<Result<UserDetailsDto>> UpdateAsync(UpdateUserDto dto)
    {
        _logger.LogInformation("Updating user: {UserId}", dto.Id);

        try
        {
            // Validate input
            if (dto.Id == Guid.Empty)
            {
                return Result<UserDetailsDto>.Failure("User ID cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(dto.Email))
            {
                return Result<UserDetailsDto>.Failure("Email is required");
            }


            // Validate EmployeeId if provided
            if (dto.EmployeeId != null)
            {
                if (dto.EmployeeId == Guid.Empty)
                {
                    return Result<UserDetailsDto>.Failure("Employee ID cannot be empty");
                }
            }

            // Validate RoleIds
            if (dto.RoleIds == null)
            {
                return Result<UserDetailsDto>.Failure("Role IDs cannot be null");
            }

            if (dto.RoleIds.Any(id => id == Guid.Empty))
            {
                return Result<UserDetailsDto>.Failure("Role IDs cannot contain empty values");
            }

            // Get user
            var user = await _userRepository.GetByIdAsync(dto.Id);
            if (user == null)
            {
                return Result<UserDetailsDto>.Failure($"User with ID {dto.Id} not found");
            }

            // Check email uniqueness if changed
            if (!string.Equals(user.Email, dto.Email, StringComparison.OrdinalIgnoreCase))
            {
                var existingUser = await _userRepository.GetByEmailAsync(dto.Email);
                if (existingUser != null)
                {
                    return Result<UserDetailsDto>.Failure($"User with email '{dto.Email}' already exists");
                }
            }

            // Update user
            user.Email = dto.Email;
            user.PhoneNumber = dto.PhoneNumber;
            user.EmployeeCode = dto.EmployeeCode;
            user.IsActive = dto.IsActive;
            user.EmployeeId = dto.EmployeeId;

            // Update roles
            user.UserRoles.Clear();
            foreach (var roleId in dto.RoleIds)
            {
                user.UserRoles.Add(new UserRole
                {
                    UserId = user.Id,
                    RoleId = roleId
                });
            }

            await _userRepository.UpdateAsync(user);

            var roles = await _permissionRepository.GetUserRolesAsync(user.Id);
            var permissions = await _permissionRepository.GetUserPermissionsAsync(user.Id);

            _logger.LogInformation("User updated successfully: {UserId}", dto.Id);
            await _unitOfWork.SaveChangesAsync();
            return Result<UserDetailsDto>.Success(MapToDetailsDto(user, roles, permissions));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating user: {UserId}", dto.Id);
            throw;
        }
    }

    /// <summary>
    /// Soft delete by an administrator. The row stays but is marked inactive and deleted with a UTC
    /// timestamp, and all refresh tokens are revoked with reason AccountDeleted. Email, roles and
    /// password hash are kept, unlike in DeleteOwnAccountAsync.
    /// </summary>
    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        _logger.LogInformation("Deleting user: {UserId}", id);

        try
        {
            if (id == Guid.Empty)
            {
                return Result<bool>.Failure("User ID cannot be empty");
            }

            var user = await _userRepository.GetByIdAsync(id);
            if (user == null)
            {
                return Result<bool>.Failure($"User with ID {id} not found");
            }

            user.IsActive = false;
            user.IsDeleted = true;
            user.DeletedAt = DateTime.UtcNow;

            await _refreshTokenRepository.RevokeAllUserTokensAsync(id, "AccountDeleted");
            await _userRepository.UpdateAsync(user);

            _logger.LogInformation("User deleted successfully: {UserId}", id);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting user: {UserId}", id);
            throw;
        }
    }

    /// <summary>
    /// Administrative password set. Unlike ChangeOwnPasswordAsync, it neither asks for nor verifies
    /// the current password and does not reject reuse; only the policy check applies.
    /// </summary>
    public async Task<Result<bool>> ChangePasswordAsync(ChangePasswordDto dto)
    {
        _logger.LogInformation("Changing password for user: {UserId}", dto.UserId);

        try
        {
            if (dto.UserId == Guid.Empty)
            {
                return Result<bool>.Failure("User ID cannot be empty");
            }

            // Get user
            var user = await _userRepository.GetByIdAsync(dto.UserId);
            if (user == null)
            {
                return Result<bool>.Failure($"User with ID {dto.UserId} not found");
            }

            // Validate new password
            var passwordValidation = _passwordPolicyService.ValidatePassword(dto.NewPassword);
            if (!passwordValidation.IsSuccess)
            {
                return Result<bool>.Failure(passwordValidation.Error!);
            }

            // Update password
            user.PasswordHash = _passwordHasher.HashPassword(dto.NewPassword);
            await _userRepository.UpdateAsync(user);

            // Force re-login across all devices after a password change
            await _refreshTokenRepository.RevokeAllUserTokensAsync(user.Id, "PasswordChangedByAdmin");

            _logger.LogInformation("Password changed successfully for user: {UserId}", dto.UserId);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error changing password for user: {UserId}", dto.UserId);
            throw;
        }
    }

    /// <summary>
    /// Self-service change for the signed-in user. Presence and confirmation checks run before any
    /// lookup. Then the current password is verified against the stored hash, reuse is rejected,
    /// and only then is the policy applied.
    /// </summary>
    public async Task<Result<bool>> ChangeOwnPasswordAsync(Guid userId, ChangeMyPasswordDto dto)
    {
        _logger.LogInformation("Changing own password for user: {UserId}", userId);

        try
        {
            if (userId == Guid.Empty)
            {
                return Result<bool>.Failure("User ID cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(dto.CurrentPassword))
            {
                return Result<bool>.Failure("Current password is required");
            }

            if (string.IsNullOrWhiteSpace(dto.NewPassword))
            {
                return Result<bool>.Failure("New password is required");
            }

            // Exact ordinal comparison: a confirmation that differs only in letter case or by a
            // trailing space fails.
            if (dto.NewPassword != dto.ConfirmNewPassword)
            {
                return Result<bool>.Failure("New password and confirmation do not match");
            }

            // Get the authenticated user
            var user = await _userRepository.GetByIdAsync(userId);
            if (user == null)
            {
                return Result<bool>.Failure($"User with ID {userId} not found");
            }

            // Verify the current password before allowing the change
            if (!_passwordHasher.VerifyPassword(dto.CurrentPassword, user.PasswordHash))
            {
                return Result<bool>.Failure("Current password is incorrect");
            }

            // Reject reusing the same password
            if (_passwordHasher.VerifyPassword(dto.NewPassword, user.PasswordHash))
            {
                return Result<bool>.Failure("New password must be different from the current password");
            }

            // Validate new password against the password policy
            var passwordValidation = _passwordPolicyService.ValidatePassword(dto.NewPassword);
            if (!passwordValidation.IsSuccess)
            {
                return Result<bool>.Failure(passwordValidation.Error!);
            }

            user.PasswordHash = _passwordHasher.HashPassword(dto.NewPassword);
            await _userRepository.UpdateAsync(user);

            // Force re-login across all devices except the current session,
            // so the current refresh token can be replaced by the caller.
            if (!string.IsNullOrWhiteSpace(dto.CurrentRefreshToken))
            {
                // Passing the caller's refresh token keeps that one session while revoking the
                // rest. A blank token falls back to revoking every token, which signs out the
                // caller too.
                await _refreshTokenRepository.RevokeOtherUserTokensAsync(user.Id, dto.CurrentRefreshToken, "PasswordChanged");
            }
            else
            {
                await _refreshTokenRepository.RevokeAllUserTokensAsync(user.Id, "PasswordChanged");
            }

            _logger.LogInformation("Own password changed successfully for user: {UserId}", userId);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error changing own password for user: {UserId}", userId);
            throw;
        }
    }

    /// <summary>
    /// Self-service deletion that requires an explicit confirmation flag and the current password.
    /// Tokens are revoked first, then personal fields are overwritten and lockout state is reset.
    /// Finally the user is deactivated and soft-deleted and all role links are removed, leaving an
    /// anonymised row.
    /// </summary>
    public async Task<Result<DeleteMyAccountResponseDto>> DeleteOwnAccountAsync(Guid userId, DeleteMyAccountDto dto)
    {
        _logger.LogInformation("Self-service account deletion requested for user {UserId}", userId);

        try
        {
            if (userId == Guid.Empty)
            {
                return Result<DeleteMyAccountResponseDto>.Failure("User ID cannot be empty");
            }

            // The confirmation flag is checked before the password, so an unconfirmed request
            // never reaches the repository.
            if (!dto.ConfirmDeletion)
            {
                return Result<DeleteMyAccountResponseDto>.Failure("You must confirm account deletion");
            }

            if (string.IsNullOrWhiteSpace(dto.Password))
            {
                return Result<DeleteMyAccountResponseDto>.Failure("Password is required");
            }

            var user = await _userRepository.GetByIdAsync(userId);
            if (user == null)
            {
                // Unlike the other not-found messages, this one does not include the id.
                return Result<DeleteMyAccountResponseDto>.Failure("User not found");
            }

            if (!_passwordHasher.VerifyPassword(dto.Password, user.PasswordHash))
            {
                return Result<DeleteMyAccountResponseDto>.Failure("Password is incorrect");
            }

            // Revoke all sessions immediately
            await _refreshTokenRepository.RevokeAllUserTokensAsync(user.Id, "AccountDeleted");

            // Anonymise personal data while keeping the row for audit integrity
            user.Email = $"deleted-{user.Id:N}@deleted.local";
            // The synthetic email set above embeds the id in N format (32 hex digits, no hyphens),
            // so each deleted row keeps a distinct email. Phone and employee code are cleared
            // outright.
            user.PhoneNumber = null;
            user.EmployeeCode = null;
            // The hash of a fresh random GUID string replaces the password hash. That string is
            // neither stored nor returned, so no known password matches the account afterwards.
            user.PasswordHash = _passwordHasher.HashPassword(Guid.NewGuid().ToString("N"));
            // Lockout counters are reset so the anonymised row carries no leftover login state.
            user.FailedLoginAttempts = 0;
            user.LockoutEnd = null;
            user.IsActive = false;
            user.IsDeleted = true;
            user.DeletedAt = DateTime.UtcNow;

            // The row keeps no role assignments after deletion.
            user.UserRoles.Clear();
            await _userRepository.UpdateAsync(user);

            // Here SaveChangesAsync runs before the success log line, so that line is written only
            // after the commit returns; if the commit throws, the catch logs the error instead.
            await _unitOfWork.SaveChangesAsync();

            _logger.LogInformation("Login account deleted for user {UserId}", userId);

            return Result<DeleteMyAccountResponseDto>.Success(
                new DeleteMyAccountResponseDto("Your account has been deleted. You have been signed out."));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting own account for user {UserId}", userId);
            throw;
        }
    }

    /// <summary>
    /// Self-service edit limited to phone and employee code. Email, active flag, employee link and
    /// roles are left untouched.
    /// </summary>
    public async Task<Result<UserDetailsDto>> UpdateMyAccountAsync(Guid userId, UpdateMyAccountDto dto)
    {
        _logger.LogInformation("Updating own account for user: {UserId}", userId);

        try
        {
            if (userId == Guid.Empty)
            {
                return Result<UserDetailsDto>.Failure("User ID cannot be empty");
            }

            // Get the authenticated user
            var user = await _userRepository.GetByIdAsync(userId);
            if (user == null)
            {
                return Result<UserDetailsDto>.Failure($"User with ID {userId} not found");
            }

            // Only update the editable personal (non-credential) fields the user owns
            user.PhoneNumber = string.IsNullOrWhiteSpace(dto.PhoneNumber) ? null : dto.PhoneNumber.Trim();
            user.EmployeeCode = string.IsNullOrWhiteSpace(dto.EmployeeCode) ? null : dto.EmployeeCode.Trim();

            await _userRepository.UpdateAsync(user);

            var roles = await _permissionRepository.GetUserRolesAsync(userId);
            var permissions = await _permissionRepository.GetUserPermissionsAsync(userId);

            _logger.LogInformation("Own account updated for user: {UserId}", userId);
            await _unitOfWork.SaveChangesAsync();
            return Result<UserDetailsDto>.Success(MapToDetailsDto(user, roles, permissions));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating own account for user: {UserId}", userId);
            throw;
        }
    }

    /// <summary>
    /// Clears the failed-attempt counter and the lockout end. IsActive is not touched, so a
    /// deactivated user stays deactivated.
    /// </summary>
    public async Task<Result<bool>> UnlockAccountAsync(Guid userId)
    {
        _logger.LogInformation("Unlocking account for user: {UserId}", userId);

        try
        {
            if (userId == Guid.Empty)
            {
                return Result<bool>.Failure("User ID cannot be empty");
            }

            var user = await _userRepository.GetByIdAsync(userId);
            if (user == null)
            {
                return Result<bool>.Failure($"User with ID {userId} not found");
            }

            user.FailedLoginAttempts = 0;
            user.LockoutEnd = null;
            await _userRepository.UpdateAsync(user);

            _logger.LogInformation("Account unlocked successfully for user: {UserId}", userId);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error unlocking account for user: {UserId}", userId);
            throw;
        }
    }

    /// <summary>
    /// Only the IsActive flag changes; refresh tokens are not revoked here and lockout state is
    /// kept. Setting the value the user already has still stages an update and returns success.
    /// </summary>
    public async Task<Result<bool>> SetActiveStatusAsync(Guid userId, bool isActive)
    {
        _logger.LogInformation("Setting active status for user: {UserId} to {IsActive}", userId, isActive);

        try
        {
            if (userId == Guid.Empty)
            {
                return Result<bool>.Failure("User ID cannot be empty");
            }

            var user = await _userRepository.GetByIdAsync(userId);
            if (user == null)
            {
                return Result<bool>.Failure($"User with ID {userId} not found");
            }

            user.IsActive = isActive;
            await _userRepository.UpdateAsync(user);

            _logger.LogInformation("Active status set for user: {UserId} to {IsActive}", userId, isActive);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error setting active status for user: {UserId}", userId);
            throw;
        }
    }

    /// <summary>
    /// Sets every user's password to one fixed default in a single repository call, then revokes
    /// each user's refresh tokens. The result carries the count returned by the repository and the
    /// default password in plain text.
    /// </summary>
    public async Task<Result<ResetAllPasswordsResultDto>> ResetAllPasswordsToTestDefaultAsync()
    {
        _logger.LogWarning("Resetting ALL tenant user passwords to the test default");

        try
        {
            // Users are loaded first only to drive the per-user token revocation. The reset itself
            // is done by ResetAllPasswordsAsync, and its returned count is what the result
            // reports.
            var users = await _userRepository.GetAllAsync();

            // Single hashing operation, applied to every user
            var defaultPasswordHash = _passwordHasher.HashPassword("Admin@123");
            // One hash is computed and shared, so every reset user ends up with an identical
            // stored hash.
            var resetCount = await _userRepository.ResetAllPasswordsAsync(defaultPasswordHash);

            // Revoke refresh tokens per user
            foreach (var user in users)
            {
                // A failed revocation is logged for that user and skipped, so one failure neither
                // stops the loop nor fails the request.
                try
                {
                    await _refreshTokenRepository.RevokeAllUserTokensAsync(user.Id, "PasswordResetToTestDefault");
                }
                catch (Exception revokeEx)
                {
                    _logger.LogWarning(revokeEx, "Failed to revoke refresh tokens for user {UserId}", user.Id);
                }
            }

            await _unitOfWork.SaveChangesAsync();
            _logger.LogWarning("Reset {Count} user password(s) to test default", resetCount);

            return Result<ResetAllPasswordsResultDto>.Success(
                new ResetAllPasswordsResultDto(resetCount, "Admin@123"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error resetting all user passwords to test default");
            throw;
        }
    }

    /// <summary>
    /// Lists employees together with their linked login, if any. Employees and all users are loaded
    /// in bulk, joined in memory on User.EmployeeId, filtered by login presence and role, and only
    /// then paged, so totalCount reflects the filters.
    /// </summary>
    public async Task<Result<PagedResult<EmployeeAccessDto>>> GetEmployeeAccessPagedAsync(EmployeeAccessFilterDto filter)
    {
        _logger.LogInformation("Getting employee access list");

        try
        {
            // Paging values are clamped: a page of 0 or below becomes 1, a PageSize of 0 becomes
            // 20, and a PageSize of 250 becomes 100.
            var page = filter.Page < 1 ? 1 : filter.Page;
            var pageSize = filter.PageSize < 1 ? 20 : Math.Min(filter.PageSize, 100);

            // Employees drive this list (employee → user direction)
            var employees = await _employeeRepository.GetPagedAsync(new EmployeeFilterDto(
                filter.SearchTerm,
                null,
                null,
                null,
                null,
                null,
                null,
                true,
                1,
                10000,
                "FullName",
                false));

            // The employee query above passes the search term with fixed values instead of the
            // caller's page, so paging for this list happens in memory below. Every user is loaded
            // for the join.
            var users = await _userRepository.GetAllAsync();

            // Index the linked login (if any) and its roles per employee
            var userByEmployeeId = users
                .Where(u => u.EmployeeId.HasValue)
                .GroupBy(u => u.EmployeeId!.Value)
                .ToDictionary(g => g.Key, g => g.First());

            // Each employee is matched by id to a linked user, and an unmatched employee is mapped
            // with a null user. If several users link to the same employee, the GroupBy above
            // keeps only the first in repository order.
            var items = employees.Items.Select(employee =>
            {
                userByEmployeeId.TryGetValue(employee.Id, out var user);
                return MapToAccessDto(employee, user);
            });

            // items is still a lazy query, so these filters compose before materialisation.
            // HasLogin false keeps only employees with no linked user.
            if (filter.HasLogin.HasValue)
            {
                items = items.Where(item => item.HasLogin == filter.HasLogin.Value);
            }

            if (filter.RoleId.HasValue)
            {
                // Employees without a login have an empty RoleIds list, so any RoleId filter drops
                // them.
                items = items.Where(item => item.RoleIds.Contains(filter.RoleId.Value));
            }

            var allItems = items.ToList();
            var totalCount = allItems.Count;

            // With 45 matches, page 2 and pageSize 20 skip 20 and return items 21 to 40, with
            // totalCount 45.
            var pageItems = allItems
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<EmployeeAccessDto>>.Success(
                new PagedResult<EmployeeAccessDto>(pageItems, totalCount, page, pageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employee access list");
            throw;
        }
    }

    /// <summary>
    /// Sets an employee's role set, creating a login when none exists. Roles are checked against
    /// all known roles, and the login is found by employee link or else by the employee's email.
    /// Then either a new user with a generated temporary password is added, or the existing user is
    /// relinked and its roles replaced.
    /// </summary>
    public async Task<Result<AssignEmployeeRolesResultDto>> AssignRolesToEmployeeAsync(Guid employeeId, AssignEmployeeRolesDto dto)
    {
        _logger.LogInformation("Assigning roles to employee: {EmployeeId}", employeeId);

        try
        {
            if (employeeId == Guid.Empty)
            {
                return Result<AssignEmployeeRolesResultDto>.Failure("Employee ID cannot be empty");
            }

            if (dto.RoleIds == null)
            {
                return Result<AssignEmployeeRolesResultDto>.Failure("Role IDs cannot be null");
            }

            if (dto.RoleIds.Any(id => id == Guid.Empty))
            {
                return Result<AssignEmployeeRolesResultDto>.Failure("Role IDs cannot contain empty values");
            }

            var employee = await _employeeRepository.GetByIdAsync(employeeId);
            if (employee == null)
            {
                return Result<AssignEmployeeRolesResultDto>.Failure($"Employee with ID {employeeId} not found");
            }

            // Distinct, validated role ids (supports multi-role assignment as a set)
            var distinctRoleIds = dto.RoleIds.Distinct().ToList();

            // Duplicates were removed above, so [A, A, B] becomes [A, B]. All roles are loaded
            // once and reused both for the existence check and for the role names in the result.
            var allRoles = await _roleRepository.GetAllWithPermissionsAsync();

            if (distinctRoleIds.Count > 0)
            {
                var knownIds = allRoles.Select(r => r.Id).ToHashSet();

                // Any unknown id rejects the whole request, so no partial assignment is made.
                if (distinctRoleIds.Any(id => !knownIds.Contains(id)))
                {
                    return Result<AssignEmployeeRolesResultDto>.Failure("One or more selected roles were not found");
                }
            }

            // Find the linked login: first by EmployeeId link, then by email match
            var user = await _userRepository.GetByEmployeeIdAsync(employeeId);
            // A user found only by email is not yet linked to this employee; the else branch links
            // it by setting EmployeeId.
            if (user == null && !string.IsNullOrWhiteSpace(employee.Email))
            {
                user = await _userRepository.GetByEmailAsync(employee.Email);
            }

            var loginCreated = false;
            string? temporaryPassword = null;

            // An empty role list behaves differently by case: with no login it fails, and with an
            // existing login it clears all roles while keeping the login.
            if (user == null)
            {
                // A login can only be created when at least one role is chosen (account rule)
                if (distinctRoleIds.Count == 0)
                {
                    return Result<AssignEmployeeRolesResultDto>.Failure(
                        "Select at least one role to create a login");
                }

                if (string.IsNullOrWhiteSpace(employee.Email))
                {
                    return Result<AssignEmployeeRolesResultDto>.Failure(
                        "Employee email is required to create a login");
                }

                // The plain temporary password is kept only to be returned in the result; the user
                // stores just its hash.
                temporaryPassword = _passwordPolicyService.GenerateCompliantPassword();

                user = new User
                {
                    Email = employee.Email,
                    PhoneNumber = employee.PhoneNumber,
                    EmployeeCode = employee.EmployeeCode,
                    EmployeeId = employee.Id,
                    PasswordHash = _passwordHasher.HashPassword(temporaryPassword),
                    IsActive = true
                };

                foreach (var roleId in distinctRoleIds)
                {
                    user.UserRoles.Add(new UserRole { RoleId = roleId });
                }

                await _userRepository.AddAsync(user);
                loginCreated = true;
            }
            else
            {
                // This also ties a login found by email to this employee, overwriting any earlier
                // employee link on that user.
                user.EmployeeId = employee.Id;
                user.UserRoles.Clear();

                foreach (var roleId in distinctRoleIds)
                {
                    user.UserRoles.Add(new UserRole
                    {
                        UserId = user.Id,
                        RoleId = roleId
                    });
                }

                await _userRepository.UpdateAsync(user);
            }

            await _unitOfWork.SaveChangesAsync();

            // Role names come from the preloaded role list, not from the user entity, so the
            // result lists exactly the validated, selected roles.
            var selectedRoles = allRoles.Where(r => distinctRoleIds.Contains(r.Id)).ToList();

            // The login flag is passed as true because a user exists on every path that reaches
            // here. The temporary password in the final result is null unless a login was created.
            var result = new EmployeeAccessDto(
                employee.Id,
                employee.FullName,
                employee.Email,
                employee.EmployeeCode,
                employee.Department?.Name,
                user.Id,
                true,
                user.IsActive,
                selectedRoles.Select(r => r.Name).ToList(),
                distinctRoleIds);

            _logger.LogInformation(
                "Roles assigned to employee {EmployeeId} (user {UserId}, loginCreated {LoginCreated})",
                employeeId, user.Id, loginCreated);

            return Result<AssignEmployeeRolesResultDto>.Success(
                new AssignEmployeeRolesResultDto(result, loginCreated, temporaryPassword));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error assigning roles to employee: {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Builds the access row for one employee. A null user yields no user id, a login flag of
    /// false, inactive status and empty role lists. Links whose Role is null or has a blank name
    /// are skipped and duplicates removed; the Cast to string follows that removal of nulls.
    /// </summary>
    private static EmployeeAccessDto MapToAccessDto(Employee employee, User? user)
    {
        var roleNames = user?.UserRoles
            .Select(ur => ur.Role?.Name)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct()
            .Cast<string>()
            .ToList() ?? new List<string>();

        // Role ids come from the links themselves, so they are present even when Role is null.
        // Guid.Empty ids are dropped.
        var roleIds = user?.UserRoles
            .Select(ur => ur.RoleId)
            .Where(id => id != Guid.Empty)
            .Distinct()
            .ToList() ?? new List<Guid>();

        return new EmployeeAccessDto(
            employee.Id,
            employee.FullName,
            employee.Email,
            employee.EmployeeCode,
            employee.Department?.Name,
            user?.Id,
            user != null,
            user?.IsActive ?? false,
            roleNames,
            roleIds);
    }

    /// <summary>
    /// Loads every user and applies each filter in memory with LINQ to Objects, before any paging
    /// by the caller.
    /// </summary>
    private async Task<List<UserListDto>> GetAllUsersWithRolesAsync(UserFilterDto filter)
    {
        var users = await _userRepository.GetAllAsync();
        
        var query = users.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
        {
            var term = filter.SearchTerm.Trim();
            // Trimmed, case-insensitive substring match on email, phone, employee code or linked
            // employee name; a null field counts as no match. Searching for " 555 " matches any
            // phone number containing "555".
            query = query.Where(u =>
                (u.Email?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (u.PhoneNumber?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (u.EmployeeCode?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (u.Employee?.FullName?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        if (filter.IsActive.HasValue)
        {
            query = query.Where(u => u.IsActive == filter.IsActive.Value);
        }

        if (filter.RoleId.HasValue)
        {
            // A user matches when any of its role links carries the requested role.
            query = query.Where(u => u.UserRoles.Any(ur => ur.RoleId == filter.RoleId.Value));
        }

        // Role names skip links whose Role is null. The lock state comes from the entity's
        // IsLockedOut check at mapping time.
        return query.Select(u => new UserListDto(
            u.Id,
            u.Email,
            u.PhoneNumber,
            u.EmployeeCode,
            u.IsActive,
            u.LastLoginAt,
            u.IsLockedOut(),
            u.Employee?.FullName,
            u.UserRoles.Select(ur => ur.Role?.Name).Where(n => n != null).Cast<string>().ToList(),
            u.CreatedAt
        )).ToList();
    }

    /// <summary>
    /// Roles and permissions come from the arguments rather than from the entity. Every caller
    /// reads them from the permission repository by user id.
    /// </summary>
    private static UserDetailsDto MapToDetailsDto(User user, List<string> roles, List<string> permissions)
    {
        return new UserDetailsDto(
            user.Id,
            user.Email,
            user.PhoneNumber,
            user.EmployeeCode,
            user.IsActive,
            user.LastLoginAt,
            user.FailedLoginAttempts,
            user.IsLockedOut(),
            user.EmployeeId,
            user.Employee?.FullName,
            roles,
            permissions,
            user.CreatedAt,
            user.UpdatedAt
        );
    }
}
