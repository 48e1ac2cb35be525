namespace HRSystem.Application.DTOs;

/// <summary>
/// Carries the whole editable state of one department, with Id naming it; the nullable parent,
/// manager, description and color may be left empty.
/// </summary>
public record UpdateDepartmentDto(
    Guid Id,
    string Name,
    string Code,
    string? Description,
    Guid? ParentDepartmentId,
    Guid? ManagerId,
    bool IsActive,
    int SortOrder,
    string? Color);

public record DepartmentSelectDto(
    Guid Id,
    string Name,
    string Code,
    string FullPath);

/// <summary>
/// DTO đồng bộ thành viên của phòng ban. Truyền danh sách Id nhân viên mong muốn.
/// </summary>
public record SyncDepartmentMembersDto(IReadOnlyList<Guid> EmployeeIds);
