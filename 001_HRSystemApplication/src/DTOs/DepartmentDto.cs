/*
 * Record shapes for departments: a flat view that carries parent and manager names, a nested tree
 * view, and the input for creating a department.
 */
namespace HRSystem.Application.DTOs;

public record DepartmentDto(
    Guid Id,
    string Name,
    string Code,
    string? Description,
    Guid? ParentDepartmentId,
    string? ParentDepartmentName,
    Guid? ManagerId,
    string? ManagerName,
    bool IsActive,
    int SortOrder,
    string? Color,
    int EmployeeCount,
    DateTime CreatedAt);

/// <summary>
/// Children holds records of this same type, so a hierarchy of any depth fits in one object graph.
/// </summary>
public record DepartmentTreeDto(
    Guid Id,
    string Name,
    string Code,
    string? Description,
    Guid? ManagerId,
    string? ManagerName,
    bool IsActive,
    int SortOrder,
    string? Color,
    int EmployeeCount,
    List<DepartmentTreeDto> Children);

/// <summary>
/// Refers to the parent and manager by ID only, with no names or counts.
/// </summary>
public record CreateDepartmentDto(
    string Name,
    string Code,
    string? Description,
    Guid? ParentDepartmentId,
    Guid? ManagerId,
    int SortOrder,
    string? Color);
