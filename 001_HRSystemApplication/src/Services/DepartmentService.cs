/*
 * Handles department reads, create, update and delete, employee membership sync, and building the
 * department tree, returning every outcome wrapped in a Result. Each public method first checks
 * its input and returns a failed Result for bad values. Work is then delegated to the department
 * and employee repositories, and entities are mapped to DTOs through the static mappers at the end
 * of the class. Write paths change entities and commit them with one IUnitOfWork.SaveChangesAsync
 * call before sending a notification through NotifyAsync, which logs and swallows its own errors.
 * Read methods log and rethrow exceptions, while write methods turn them into failed Results
 * carrying the innermost exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Service implementation for department management operations
/// </summary>
public class DepartmentService(
    IDepartmentRepository departmentRepository,
    IEmployeeRepository employeeRepository,
    INotificationService notificationService,
    ILogger<DepartmentService> logger,
    IUnitOfWork unitOfWork) : IDepartmentService
{
    private readonly IDepartmentRepository _departmentRepository = departmentRepository;
    private readonly IEmployeeRepository _employeeRepository = employeeRepository;
    private readonly INotificationService _notificationService = notificationService;
    private readonly ILogger<DepartmentService> _logger = logger;
    /// <summary>
    /// Write paths change loaded entities or call repository add/delete first and persist through
    /// SaveChangesAsync on this field, so the order is always modify, then save, then notify.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork = unitOfWork;

    /// <summary>
    /// Gets a department by its unique identifier
    /// </summary>
    public async Task<Result<DepartmentDto>> GetByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting department by ID: {DepartmentId}", id);

        // An empty Guid is rejected before any repository call and is reported as a failed Result
        // rather than an exception.
        if (id == Guid.Empty)
        {
            return Result<DepartmentDto>.Failure("Department ID cannot be empty");
        }

        try
        {
            var department = await _departmentRepository.GetByIdAsync(id);

            // A missing department is an ordinary failure Result, so callers can tell "not found"
            // apart from infrastructure errors, which are rethrown below.
            if (department == null)
            {
                return Result<DepartmentDto>.Failure($"Department with ID '{id}' not found");
            }

            var dto = MapToDto(department);
            await _unitOfWork.SaveChangesAsync(); return Result<DepartmentDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting department: {DepartmentId}", id);
            // Using a bare throw keeps the original stack trace; callers of the read methods must
            // handle exceptions themselves, unlike callers of CreateAsync, UpdateAsync,
            // DeleteAsync and SyncMembersAsync.
            throw;
        }
    }

    /// <summary>
    /// Gets a department by its unique code
    /// </summary>
    public async Task<Result<DepartmentDto>> GetByCodeAsync(string code)
    {
        _logger.LogInformation("Getting department by code: {Code}", code);

        // Whitespace-only codes are rejected, but a valid code is passed to the repository
        // untrimmed, so " HR" and "HR" are separate lookups.
        if (string.IsNullOrWhiteSpace(code))
        {
            return Result<DepartmentDto>.Failure("Department code cannot be empty");
        }

        try
        {
            var department = await _departmentRepository.GetByCodeAsync(code);

            if (department == null)
            {
                return Result<DepartmentDto>.Failure($"Department with code '{code}' not found");
            }

            var dto = MapToDto(department);
            await _unitOfWork.SaveChangesAsync(); return Result<DepartmentDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting department by code: {Code}", code);
            throw;
        }
    }

    /// <summary>
    /// Gets all departments as a flat list
    /// </summary>
    public async Task<Result<List<DepartmentDto>>> GetAllAsync()
    {
        _logger.LogInformation("Getting all departments");

        try
        {
            var departments = await _departmentRepository.GetAllWithEmployeeCountAsync();
            // Sorting by SortOrder and then Name, departments IT(0), Sales(1) and Finance(1) come
            // out as IT, Finance, Sales.
            var dtos = departments.Select(MapToDto).OrderBy(d => d.SortOrder).ThenBy(d => d.Name).ToList();

            await _unitOfWork.SaveChangesAsync(); return Result<List<DepartmentDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all departments");
            throw;
        }
    }

    /// <summary>
    /// Gets departments as a hierarchical tree structure
    /// </summary>
    public async Task<Result<List<DepartmentTreeDto>>> GetHierarchyAsync()
    {
        _logger.LogInformation("Getting department hierarchy");

        try
        {
            // Get all root departments (no parent)
            var rootDepartments = await _departmentRepository.GetRootDepartmentsAsync();

            // Build tree structure recursively
            var treeDtos = new List<DepartmentTreeDto>();

            // Roots are ordered by SortOrder only, and OrderBy is stable, so roots with the same
            // SortOrder keep the order the repository returned them in.
            foreach (var root in rootDepartments.OrderBy(d => d.SortOrder))
            {
                // Each node in the tree costs one GetChildrenAsync query inside
                // BuildDepartmentTreeAsync, so the number of queries grows with the number of
                // departments.
                var treeDto = await BuildDepartmentTreeAsync(root);
                treeDtos.Add(treeDto);
            }

            await _unitOfWork.SaveChangesAsync(); return Result<List<DepartmentTreeDto>>.Success(treeDtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting department hierarchy");
            throw;
        }
    }

    /// <summary>
    /// Gets departments optimized for dropdown/select lists
    /// </summary>
    public async Task<Result<List<DepartmentSelectDto>>> GetForSelectAsync()
    {
        _logger.LogInformation("Getting departments for select");

        try
        {
            var departments = await _departmentRepository.GetForSelectAsync();

            // The path comes from the entity's GetFullPath, and the list is sorted on that string
            // with the default culture-aware string comparer.
            var dtos = departments
                .Select(d => new DepartmentSelectDto(
                    d.Id,
                    d.Name,
                    d.Code,
                    d.GetFullPath()))
                .OrderBy(d => d.FullPath)
                .ToList();

            await _unitOfWork.SaveChangesAsync(); return Result<List<DepartmentSelectDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting departments for select");
            throw;
        }
    }

    /// <summary>
    /// Creates a new department
    /// </summary>
    public async Task<Result<DepartmentDto>> CreateAsync(CreateDepartmentDto dto)
    {
        _logger.LogInformation("Creating department: {DepartmentName}", dto.Name);

        // Validation
        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            return Result<DepartmentDto>.Failure("Department name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Code))
        {
            return Result<DepartmentDto>.Failure("Department code is required");
        }

        // Zero is a valid sort order; only negative values are rejected.
        if (dto.SortOrder < 0)
        {
            return Result<DepartmentDto>.Failure("Sort order cannot be negative");
        }

        try
        {
            // A code that is already taken does not fail creation here; it is replaced with a
            // suffixed variant, for example "HR" becoming "HR-9C4E1A". UpdateAsync instead rejects
            // a duplicate.
            var code = await EnsureUniqueDepartmentCodeAsync(dto.Code.Trim());

            // Check if parent department exists (if provided)
            if (dto.ParentDepartmentId.HasValue)
            {
                // Only existence is checked, because a department that does not exist yet cannot
                // have descendants that would form a cycle.
                var parentDepartment = await _departmentRepository.GetByIdAsync(dto.ParentDepartmentId.Value);
                if (parentDepartment == null)
                {
                    return Result<DepartmentDto>.Failure("Parent department not found");
                }
            }

            // Check if manager exists (if provided)
            if (dto.ManagerId.HasValue)
            {
                var manager = await _employeeRepository.GetByIdAsync(dto.ManagerId.Value);
                if (manager == null)
                {
                    return Result<DepartmentDto>.Failure("Manager not found");
                }

                // This runs only after the manager has been found, so a missing manager fails
                // before any job level is touched.
                EnsureDepartmentHeadJobLevel(manager);
            }

            // Create department entity
            var department = new Department
            {
                Name = dto.Name.Trim(),
                Code = code,
                Description = dto.Description,
                ParentDepartmentId = dto.ParentDepartmentId,
                ManagerId = dto.ManagerId,
                SortOrder = dto.SortOrder,
                Color = dto.Color,
                IsActive = true
            };

            // Save to database
            var savedDepartment = await _departmentRepository.AddAsync(department);
            // The department is committed before the notification is sent, so a notification
            // failure can never undo the creation.
            await _unitOfWork.SaveChangesAsync();

            _logger.LogInformation("Department created successfully: {DepartmentId}", savedDepartment.Id);

            await NotifyAsync("Department Created", $"Department '{savedDepartment.Name}' has been created.", NotificationType.Department, savedDepartment.Id, "Department");

            return Result<DepartmentDto>.Success(MapToDto(savedDepartment));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating department: {DepartmentName}", dto.Name);
            // GetBaseException returns the innermost exception, so a wrapped database error
            // surfaces its own message in the Result.
            return Result<DepartmentDto>.Failure("Failed to create department: " + ex.GetBaseException().Message);
        }
    }

    /// <summary>
    /// Updates an existing department
    /// </summary>
    public async Task<Result<DepartmentDto>> UpdateAsync(UpdateDepartmentDto dto)
    {
        _logger.LogInformation("Updating department: {DepartmentId}", dto.Id);

        // Validation
        if (dto.Id == Guid.Empty)
        {
            return Result<DepartmentDto>.Failure("Department ID cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            return Result<DepartmentDto>.Failure("Department name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Code))
        {
            return Result<DepartmentDto>.Failure("Department code is required");
        }

        if (dto.SortOrder < 0)
        {
            return Result<DepartmentDto>.Failure("Sort order cannot be negative");
        }

        try
        {
            // Get existing department
            var department = await _departmentRepository.GetByIdAsync(dto.Id);
            if (department == null)
            {
                return Result<DepartmentDto>.Failure($"Department with ID '{dto.Id}' not found");
            }

            // Check if another department with the same code exists (excluding current department)
            if (await _departmentRepository.CodeExistsAsync(dto.Code, dto.Id))
            {
                // The exclusion id lets a department keep its own code. The code is checked
                // exactly as given, without trimming.
                return Result<DepartmentDto>.Failure($"Department code '{dto.Code}' already exists");
            }

            // Check if parent department exists (if provided)
            if (dto.ParentDepartmentId.HasValue)
            {
                // Prevent circular reference
                if (dto.ParentDepartmentId == dto.Id)
                {
                    // This is checked before the parent lookup, so a self-reference fails without
                    // querying the repository.
                    return Result<DepartmentDto>.Failure("A department cannot be its own parent");
                }

                var parentDepartment = await _departmentRepository.GetByIdAsync(dto.ParentDepartmentId.Value);
                if (parentDepartment == null)
                {
                    return Result<DepartmentDto>.Failure("Parent department not found");
                }
            }

            // Check if manager exists (if provided)
            if (dto.ManagerId.HasValue)
            {
                var manager = await _employeeRepository.GetByIdAsync(dto.ManagerId.Value);
                if (manager == null)
                {
                    return Result<DepartmentDto>.Failure("Manager not found");
                }

                EnsureDepartmentHeadJobLevel(manager);
            }

            // Update department properties
            department.Name = dto.Name;
            // Name and Code are stored exactly as sent, with no trimming and no uniqueness suffix,
            // unlike CreateAsync.
            department.Code = dto.Code;
            department.Description = dto.Description;
            department.ParentDepartmentId = dto.ParentDepartmentId;
            department.ManagerId = dto.ManagerId;
            // IsActive is taken from the request, so an update can deactivate a department;
            // CreateAsync always sets it to true.
            department.IsActive = dto.IsActive;
            department.SortOrder = dto.SortOrder;
            department.Color = dto.Color;

            // All property changes, and any job level change made by EnsureDepartmentHeadJobLevel,
            // are committed in this single save.
            await _unitOfWork.SaveChangesAsync();

            _logger.LogInformation("Department updated successfully: {DepartmentId}", dto.Id);

            await NotifyAsync("Department Updated", $"Department '{department.Name}' has been updated.", NotificationType.Department, department.Id, "Department");

            return Result<DepartmentDto>.Success(MapToDto(department));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating department: {DepartmentId}", dto.Id);
            return Result<DepartmentDto>.Failure("Failed to update department: " + ex.GetBaseException().Message);
        }
    }

    /// <summary>
    /// Deletes a department after unassigning its employees
    /// </summary>
    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        _logger.LogInformation("Deleting department: {DepartmentId}", id);

        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Department ID cannot be empty");
        }

        try
        {
            // The department is loaded with its child departments and employees, because both
            // collections are read below.
            var department = await _departmentRepository.GetWithChildrenAsync(id);
            if (department == null)
            {
                return Result<bool>.Failure($"Department with ID '{id}' not found");
            }

            // Check if department has child departments
            if (department.ChildDepartments.Count > 0)
            {
                // Deletion is refused while children exist, so subtrees are never orphaned; they
                // must be moved or deleted first.
                return Result<bool>.Failure($"Cannot delete department with child departments. Move or delete them first.");
            }

            // The loop runs over a copy of the collection, so the collection can change while
            // employees are unassigned without invalidating the enumerator.
            foreach (var employee in department.Employees.ToList())
                employee.DepartmentId = null;
            // Employees and the manager link are cleared, not deleted; the employees remain in the
            // system without a department.
            department.ManagerId = null;

            // The delete and the unassignments above are committed together by the single
            // SaveChangesAsync that follows.
            await _departmentRepository.DeleteAsync(id);
            await _unitOfWork.SaveChangesAsync();

            _logger.LogInformation("Department deleted successfully: {DepartmentId}", id);

            // No related entity id is attached, because the department no longer exists to link
            // to.
            await NotifyAsync("Department Deleted", $"Department '{department.Name}' has been deleted.", NotificationType.Department);

            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting department: {DepartmentId}", id);
            return Result<bool>.Failure("Failed to delete department: " + ex.GetBaseException().Message);
        }
    }

    /// <summary>
    /// Gets employees in a specific department
    /// </summary>
    public async Task<Result<List<EmployeeListDto>>> GetEmployeesAsync(Guid departmentId)
    {
        _logger.LogInformation("Getting employees for department: {DepartmentId}", departmentId);

        if (departmentId == Guid.Empty)
        {
            return Result<List<EmployeeListDto>>.Failure("Department ID cannot be empty");
        }

        try
        {
            var employees = await _employeeRepository.GetByDepartmentAsync(departmentId);

            var dtos = employees.Select(MapEmployeeToListDto).ToList();

            await _unitOfWork.SaveChangesAsync(); return Result<List<EmployeeListDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employees for department: {DepartmentId}", departmentId);
            throw;
        }
    }

    /// <summary>
    /// Adds and removes employees so they match the given list (department assignment).
    /// </summary>
    public async Task<Result<List<EmployeeListDto>>> SyncMembersAsync(Guid departmentId, IReadOnlyList<Guid> employeeIds)
    {
        _logger.LogInformation("Syncing {Count} members for department {DepartmentId}", employeeIds.Count, departmentId);

        if (departmentId == Guid.Empty)
        {
            return Result<List<EmployeeListDto>>.Failure("Department ID cannot be empty");
        }

        try
        {
            // The result is a sequence, so the first match is taken; an unknown id yields null and
            // a failure below.
            var departments = await _departmentRepository.FindAsync(d => d.Id == departmentId);
            var department = departments.FirstOrDefault();
            if (department == null)
            {
                return Result<List<EmployeeListDto>>.Failure($"Department with ID '{departmentId}' not found");
            }

            // Empty ids are dropped and duplicates collapse into the set. The current manager is
            // then always added, so the manager stays a member whatever the caller sends.
            var selectedIds = employeeIds.Where(id => id != Guid.Empty).Distinct().ToHashSet();
            if (department.ManagerId is { } managerId)
                selectedIds.Add(managerId);

            var currentEmployees = await _employeeRepository.GetByDepartmentAsync(departmentId);
            var currentIds = currentEmployees.Select(e => e.Id).ToHashSet();

            // Example: current members {A, B, M}, requested {B, C}, manager M. The selected set is
            // {B, C, M}, so C is added and only A is removed.
            var toAddIds = selectedIds.Where(id => !currentIds.Contains(id)).ToList();
            var toRemoveIds = currentIds.Where(id => !selectedIds.Contains(id)).ToList();

            foreach (var addId in toAddIds)
            {
                var employee = await _employeeRepository.GetByIdAsync(addId);
                if (employee == null)
                {
                    // The first unknown id ends the sync before SaveChangesAsync, so none of this
                    // call's assignments are committed by it.
                    return Result<List<EmployeeListDto>>.Failure($"Employee(s) not found: {addId}");
                }

                if (employee.DepartmentId != departmentId)
                {
                    employee.DepartmentId = departmentId;
                }
            }

            foreach (var removeId in toRemoveIds)
            {
                // The manager is never unassigned, which matches the manager being forced into the
                // selected set above.
                if (department.ManagerId == removeId)
                    continue;

                var employee = await _employeeRepository.GetByIdAsync(removeId);
                // An id that no longer resolves to an employee is skipped without causing a
                // failure.
                if (employee != null)
                    employee.DepartmentId = null;
            }

            await _unitOfWork.SaveChangesAsync();

            // Membership is queried again after the save, so the returned list reflects what was
            // persisted rather than the in-memory diff.
            var updatedEmployees = await _employeeRepository.GetByDepartmentAsync(departmentId);
            var dtos = updatedEmployees.Select(MapEmployeeToListDto).ToList();

            _logger.LogInformation(
                "Department {DepartmentId} membership synced to {Count} employees",
                departmentId,
                dtos.Count);

            return Result<List<EmployeeListDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing members for department: {DepartmentId}", departmentId);
            return Result<List<EmployeeListDto>>.Failure("Failed to sync department members: " + ex.GetBaseException().Message);
        }
    }

    /// <summary>
    /// Gets child departments of a parent department
    /// </summary>
    public async Task<Result<List<DepartmentDto>>> GetChildrenAsync(Guid parentId)
    {
        _logger.LogInformation("Getting child departments for: {ParentId}", parentId);

        try
        {
            // There is no empty-id check here, unlike the other methods; the parentId is passed to
            // the repository as given.
            var children = await _departmentRepository.GetChildrenAsync(parentId);
            var dtos = children.Select(MapToDto).OrderBy(d => d.SortOrder).ToList();

            await _unitOfWork.SaveChangesAsync(); return Result<List<DepartmentDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting child departments: {ParentId}", parentId);
            throw;
        }
    }

    #region Private Helper Methods

    /// <summary>
    /// userId defaults to null and none of the callers in this class pass one. Exceptions are
    /// logged and swallowed, so a failed notification never changes the Result of the operation
    /// that triggered it.
    /// </summary>
    private async Task NotifyAsync(string title, string message, NotificationType type, Guid? relatedEntityId = null, string? relatedEntityType = null, Guid? userId = null)
    {
        try
        {
            await _notificationService.CreateAsync(new CreateNotificationDto(
                userId, title, message, type,
                RelatedEntityType: relatedEntityType,
                RelatedEntityId: relatedEntityId));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create notification: {Title}", title);
        }
    }

    private async Task<string> EnsureUniqueDepartmentCodeAsync(string requestedCode)
    {
        // A blank request falls back to "DEPT". The base is cut to 40 characters so that base,
        // dash and 6-character suffix fit within 47 characters.
        var baseCode = string.IsNullOrWhiteSpace(requestedCode) ? "DEPT" : requestedCode.Trim();
        if (baseCode.Length > 40)
        {
            baseCode = baseCode[..40];
        }

        if (!await _departmentRepository.CodeExistsAsync(baseCode))
        {
            return baseCode;
        }

        // Up to eight random suffixes are tried, each with its own existence check, before the
        // fallback below.
        for (var attempt = 0; attempt < 8; attempt++)
        {
            // The suffix is the first six hex digits of a new GUID in upper case, so "HR" might
            // become "HR-3FA2B1".
            var suffix = Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
            var candidate = $"{baseCode}-{suffix}";
            if (candidate.Length > 50)
            {
                candidate = candidate[..50];
            }

            if (!await _departmentRepository.CodeExistsAsync(candidate))
            {
                return candidate;
            }
        }

        return $"DEPT-{Guid.NewGuid():N}"[..50];
    }

    private async Task<DepartmentTreeDto> BuildDepartmentTreeAsync(Department department)
    {
        // Recursion goes one level per call, so the call depth equals the depth of the department
        // hierarchy below this node.
        var children = await _departmentRepository.GetChildrenAsync(department.Id);

        var childDtos = new List<DepartmentTreeDto>();
        foreach (var child in children.OrderBy(c => c.SortOrder))
        {
            var childDto = await BuildDepartmentTreeAsync(child);
            childDtos.Add(childDto);
        }

        // The employee count is read from the Employees collection on the entity, so it reflects
        // only the employees loaded with it.
        return new DepartmentTreeDto(
            department.Id,
            department.Name,
            department.Code,
            department.Description,
            department.ManagerId,
            department.Manager?.FullName,
            department.IsActive,
            department.SortOrder,
            department.Color,
            department.Employees.Count,
            childDtos);
    }

    private void EnsureDepartmentHeadJobLevel(Employee head)
    {
        // The method returns quietly when the policy reports no change and logs only when it has
        // raised the head's level, recording the new JobLevel.
        if (!Common.DepartmentHeadJobLevelPolicy.TryEnsureMinimumLevel(head))
            return;

        _logger.LogInformation(
            "Promoted department head {EmployeeId} job level to {JobLevel}",
            head.Id,
            head.JobLevel);
    }

    /// <summary>
    /// Maps Department entity to DepartmentDto
    /// </summary>
    private static DepartmentDto MapToDto(Department department)
    {
        // The parent and manager names use null-conditional access, so they are null both for root
        // or unmanaged departments and when the navigation property is not loaded.
        return new DepartmentDto(
            department.Id,
            department.Name,
            department.Code,
            department.Description,
            department.ParentDepartmentId,
            department.ParentDepartment?.Name,
            department.ManagerId,
            department.Manager?.FullName,
            department.IsActive,
            department.SortOrder,
            department.Color,
            department.Employees.Count,
            department.CreatedAt
        );
    }

    /// <summary>
    /// Maps Employee entity to EmployeeListDto
    /// </summary>
    private static EmployeeListDto MapEmployeeToListDto(Employee employee)
    {
        // Employment status and type are each passed twice, once as the enum value and once as its
        // name from ToString.
        return new EmployeeListDto(
            employee.Id,
            employee.FullName,
            employee.Email,
            employee.EmployeeCode,
            employee.ProfilePictureUrl,
            employee.Department?.Name,
            employee.Position?.Title,
            employee.EmploymentStatus,
            employee.EmploymentStatus.ToString(),
            employee.EmploymentType,
            employee.EmploymentType.ToString(),
            employee.HireDate,
            employee.IsActive
        );
    }

    #endregion
}
