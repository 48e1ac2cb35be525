/*
 * Immutable positional records that carry user-account data for updates, password changes and
 * resets, self-deletion, and paged filtering, with defaults filling any omitted optional
 * parameters.
 */
using System;
using System.Collections.Generic;

namespace HRSystem.Application.DTOs;

// ==================== User CRUD DTOs ====================
public record UpdateUserDto(
    Guid Id,
    string Email,
    string? PhoneNumber,
    string? EmployeeCode,
    bool IsActive,
    Guid? EmployeeId,
    List<Guid> RoleIds
);

// ==================== Password Management DTOs ====================
public record ChangePasswordDto(
    Guid UserId,
    string NewPassword
    );

/// <summary>
/// Pairs a count with one Password string, so a single value is returned for every counted account.
/// </summary>
public record ResetAllPasswordsResultDto(
    int ResetCount,
    string Password
);

/// <summary>
/// Carries NewPassword and ConfirmNewPassword separately; nothing here compares them.
/// </summary>
public record ChangeMyPasswordDto(
    string CurrentPassword,
    string NewPassword,
    string ConfirmNewPassword,
    string? CurrentRefreshToken = null  // ✅ اختياري - للحفاظ على الجلسة الحالية
);

/// <summary>
/// ConfirmDeletion is a plain bool, so nothing here requires it to be true.
/// </summary>
public record DeleteMyAccountDto(
    string Password,
    bool ConfirmDeletion,
    string? RefreshToken = null  // ✅ اختياري - لإلغاء التوكن بعد الحذف
);

public record DeleteMyAccountResponseDto(
    string Message
);

// ==================== User Filter DTO ====================
public record UserFilterDto(
    string? SearchTerm,
    bool? IsActive,
    Guid? RoleId,
    int Page = 1,
    int PageSize = 20,
    string? SortBy = "Email",
    bool SortDescending = false
);
