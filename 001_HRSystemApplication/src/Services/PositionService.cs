/*
 * Handles positions: lookups by ID, code or department, list and select views, create, update,
 * delete, listing a position's employees and proposing the next position code. Each public method
 * checks its arguments first and returns a Failure result without touching a repository when they
 * are invalid. Checks that need the database run inside a try block. Entities are read and written
 * through the position, department and employee repositories, turned into DTOs by MapToDto or
 * MapEmployeeToListDto, and then SaveChangesAsync on the unit of work runs just before a Success
 * result is returned. Unexpected exceptions are logged and rethrown, except in GetNextCodeAsync,
 * which turns them into a Failure.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class PositionService : IPositionService
{
    private readonly IPositionRepository _positionRepository;
    private readonly IDepartmentRepository _departmentRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly ILogger<PositionService> _logger;
    /// <summary>
    /// SaveChangesAsync is called once per successful call, after the repository work and mapping.
    /// Every public method except GetNextCodeAsync calls it, read-only ones included, and no path
    /// that returns a Failure reaches it.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// The dependencies are stored as given, with no null checks, so a missing one only surfaces
    /// when a method first uses it.
    /// </summary>
    public PositionService(
        IPositionRepository positionRepository,
        IDepartmentRepository departmentRepository,
        IEmployeeRepository employeeRepository,
        ILogger<PositionService> logger,
        IUnitOfWork unitOfWork)
    {
        _positionRepository = positionRepository;
        _departmentRepository = departmentRepository;
        _employeeRepository = employeeRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    public async Task<Result<PositionDto>> GetByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting position by ID: {PositionId}", id);

        // Guid.Empty is rejected before the try block, so no repository call or save happens for
        // it.
        if (id == Guid.Empty)
        {
            return Result<PositionDto>.Failure("Position ID cannot be empty");
        }

        try
        {
            var position = await _positionRepository.GetByIdAsync(id);

            // A missing row is an expected outcome and becomes a Failure. Only exceptions from the
            // repository or the save reach the catch, which logs and rethrows them unchanged.
            if (position == null)
            {
                return Result<PositionDto>.Failure($"Position with ID '{id}' not found");
            }

            var dto = MapToDto(position);
            await _unitOfWork.SaveChangesAsync();
            return Result<PositionDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting position: {PositionId}", id);
            throw;
        }
    }

    public async Task<Result<PositionDto>> GetByCodeAsync(string code)
    {
        _logger.LogInformation("Getting position by code: {Code}", code);

        // Null, empty and whitespace-only codes are rejected. A non-blank code is passed to the
        // repository exactly as given, without trimming.
        if (string.IsNullOrWhiteSpace(code))
        {
            return Result<PositionDto>.Failure("Position code cannot be empty");
        }

        try
        {
            var position = await _positionRepository.GetByCodeAsync(code);

            if (position == null)
            {
                return Result<PositionDto>.Failure($"Position with code '{code}' not found");
            }

            var dto = MapToDto(position);
            await _unitOfWork.SaveChangesAsync();
            return Result<PositionDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting position by code: {Code}", code);
            throw;
        }
    }

    public async Task<Result<List<PositionDto>>> GetAllAsync()
    {
        _logger.LogInformation("Getting all positions");

        try
        {
            // EmployeeCount in each DTO is computed by MapToDto from position.Employees, so it
            // reflects whatever employees this repository call populated.
            var positions = await _positionRepository.GetAllWithEmployeeCountAsync();

            // Sorting happens in memory after mapping, by Title with the default string comparer.
            // OrderBy is stable, so positions with equal titles keep the order the repository
            // returned them in.
            var dtos = positions
                .Select(MapToDto)
                .OrderBy(p => p.Title)
                .ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<PositionDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all positions");
            throw;
        }
    }

    public async Task<Result<List<PositionDto>>> GetByDepartmentAsync(Guid departmentId)
    {
        _logger.LogInformation("Getting positions for department: {DepartmentId}", departmentId);

        if (departmentId == Guid.Empty)
        {
            return Result<List<PositionDto>>.Failure("Department ID cannot be empty");
        }

        try
        {
            // The department itself is never looked up, so an unknown department ID is not a
            // Failure; the result is whatever list the repository returns, wrapped in Success.
            var positions = await _positionRepository.GetByDepartmentAsync(departmentId);

            var dtos = positions
                .Select(MapToDto)
                .OrderBy(p => p.Title)
                .ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<PositionDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting positions for department: {DepartmentId}", departmentId);
            throw;
        }
    }

    public async Task<Result<List<PositionSelectDto>>> GetForSelectAsync()
    {
        _logger.LogInformation("Getting positions for select");

        try
        {
            var positions = await _positionRepository.GetForSelectAsync();

            // Only ID, title, code and department name are projected. The department name is null
            // for a position whose Department is not set.
            var dtos = positions
                .Select(p => new PositionSelectDto(
                    p.Id,
                    p.Title,
                    p.Code,
                    p.Department?.Name
                ))
                .OrderBy(p => p.Title)
                .ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<PositionSelectDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting positions for select");
            throw;
        }
    }

    public async Task<Result<PositionDto>> CreateAsync(CreatePositionDto dto)
    {
        _logger.LogInformation("Creating position: {PositionTitle}", dto.Title);

        // Validation
        if (string.IsNullOrWhiteSpace(dto.Title))
        {
            return Result<PositionDto>.Failure("Position title is required");
        }

        // These checks reject negatives only, so zero is accepted. The min-versus-max comparison
        // waits until after the code and department lookups inside the try block.
        if (dto.MinSalary.HasValue && dto.MinSalary.Value < 0)
        {
            return Result<PositionDto>.Failure("Minimum salary cannot be negative");
        }

        if (dto.MaxSalary.HasValue && dto.MaxSalary.Value < 0)
        {
            return Result<PositionDto>.Failure("Maximum salary cannot be negative");
        }

        if (dto.RequiredExperienceYears.HasValue && dto.RequiredExperienceYears.Value < 0)
        {
            return Result<PositionDto>.Failure("Required experience years cannot be negative");
        }

        try
        {
            // Code resolution runs before the department and salary-range checks, so the
            // repository may be asked for a generated code even when the request then fails.
            var code = await ResolveCreateCodeAsync(dto.Code);
            
            // A department is optional. When no DepartmentId is sent, the position is created
            // without one; when one is sent, it must be found.
            if (dto.DepartmentId.HasValue)
            {
                var department = await _departmentRepository.GetByIdAsync(dto.DepartmentId.Value);
                if (department == null)
                {
                    return Result<PositionDto>.Failure("Department not found");
                }
            }

            // Both bounds must be set for this check to apply. For example, MinSalary 60000 with
            // MaxSalary 50000 fails, while MinSalary 60000 with no MaxSalary passes.
            if (dto.MinSalary.HasValue && dto.MaxSalary.HasValue && dto.MinSalary > dto.MaxSalary)
            {
                return Result<PositionDto>.Failure("Minimum salary cannot be greater than maximum salary");
            }

            // Create position
            var position = new Position
            {
                Title = dto.Title,
                Code = code,
                Description = dto.Description,
                DepartmentId = dto.DepartmentId,
                MinSalary = dto.MinSalary,
                MaxSalary = dto.MaxSalary,
                Currency = dto.Currency,
                Qualifications = dto.Qualifications,
                RequiredExperienceYears = dto.RequiredExperienceYears,
                IsActive = true
            };

            // New positions are always created active, and Title is stored as given, untrimmed,
            // unlike the code.
            var createdPosition = await _positionRepository.AddAsync(position);

            _logger.LogInformation("Position created successfully: {PositionId}", createdPosition.Id);

            // The DTO is built from the entity AddAsync returned, before SaveChangesAsync runs, so
            // its Id and CreatedAt are whatever that entity holds at this point.
            var resultDto = MapToDto(createdPosition);
            await _unitOfWork.SaveChangesAsync();
            return Result<PositionDto>.Success(resultDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating position: {PositionTitle}", dto.Title);
            throw;
        }
    }

    public async Task<Result<PositionDto>> UpdateAsync(UpdatePositionDto dto)
    {
        _logger.LogInformation("Updating position: {PositionId}", dto.Id);

        // Validation
        if (dto.Id == Guid.Empty)
        {
            return Result<PositionDto>.Failure("Position ID cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(dto.Title))
        {
            return Result<PositionDto>.Failure("Position title is required");
        }

        // Unlike CreateAsync, an update must carry an explicit code. A blank one is rejected
        // instead of being replaced by a generated code, and the code is not trimmed.
        if (string.IsNullOrWhiteSpace(dto.Code))
        {
            return Result<PositionDto>.Failure("Position code is required");
        }

        if (dto.MinSalary.HasValue && dto.MinSalary.Value < 0)
        {
            return Result<PositionDto>.Failure("Minimum salary cannot be negative");
        }

        if (dto.MaxSalary.HasValue && dto.MaxSalary.Value < 0)
        {
            return Result<PositionDto>.Failure("Maximum salary cannot be negative");
        }

        if (dto.RequiredExperienceYears.HasValue && dto.RequiredExperienceYears.Value < 0)
        {
            return Result<PositionDto>.Failure("Required experience years cannot be negative");
        }

        try
        {
            // Get existing position
            var position = await _positionRepository.GetByIdAsync(dto.Id);

            if (position == null)
            {
                return Result<PositionDto>.Failure($"Position with ID '{dto.Id}' not found");
            }

            // Check if code is being changed and if new code already exists
            if (await _positionRepository.CodeExistsAsync(dto.Code, dto.Id))
            {
                // A code that is already taken is a Failure here, whereas CreateAsync silently
                // substitutes a generated code. The position's own Id is passed to CodeExistsAsync
                // where CreateAsync passes null.
                return Result<PositionDto>.Failure($"Position code '{dto.Code}' already exists");
            }

            // Validate department if being changed
            if (dto.DepartmentId.HasValue)
            {
                var department = await _departmentRepository.GetByIdAsync(dto.DepartmentId.Value);
                if (department == null)
                {
                    return Result<PositionDto>.Failure("Department not found");
                }
            }

            // Validate salary range
            if (dto.MinSalary.HasValue && dto.MaxSalary.HasValue && dto.MinSalary > dto.MaxSalary)
            {
                return Result<PositionDto>.Failure("Minimum salary cannot be greater than maximum salary");
            }

            // Update position
            position.Title = dto.Title;
            // Every field is overwritten from the DTO, so a null DepartmentId, salary, currency or
            // other optional value clears the stored one. IsActive is taken from the request here,
            // while CreateAsync always sets it to true.
            position.Code = dto.Code;
            position.Description = dto.Description;
            position.DepartmentId = dto.DepartmentId;
            position.MinSalary = dto.MinSalary;
            position.MaxSalary = dto.MaxSalary;
            position.Currency = dto.Currency;
            position.IsActive = dto.IsActive;
            position.Qualifications = dto.Qualifications;
            position.RequiredExperienceYears = dto.RequiredExperienceYears;

            await _positionRepository.UpdateAsync(position);

            _logger.LogInformation("Position updated successfully: {PositionId}", dto.Id);

            // The department name comes from the position's Department navigation, which this
            // method does not reassign when DepartmentId changes.
            var resultDto = MapToDto(position);
            await _unitOfWork.SaveChangesAsync();
            return Result<PositionDto>.Success(resultDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating position: {PositionId}", dto.Id);
            throw;
        }
    }

    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        _logger.LogInformation("Deleting position: {PositionId}", id);

        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Position ID cannot be empty");
        }

        try
        {
            // Check if position exists
            var position = await _positionRepository.GetByIdAsync(id);

            if (position == null)
            {
                return Result<bool>.Failure($"Position with ID '{id}' not found");
            }

            // Check if position has employees
            var employees = await _employeeRepository.GetByPositionAsync(id);

            // Any employee returned by GetByPositionAsync blocks deletion. PositionStaffing is not
            // applied here, so this check is not filtered the way EmployeeCount in the DTOs is.
            if (employees.Any())
            {
                return Result<bool>.Failure($"Cannot delete position with assigned employees");
            }

            // Delete position
            await _positionRepository.DeleteAsync(id);

            _logger.LogInformation("Position deleted successfully: {PositionId}", id);

            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting position: {PositionId}", id);
            throw;
        }
    }

    public async Task<Result<List<EmployeeListDto>>> GetEmployeesAsync(Guid positionId)
    {
        _logger.LogInformation("Getting employees for position: {PositionId}", positionId);

        if (positionId == Guid.Empty)
        {
            return Result<List<EmployeeListDto>>.Failure("Position ID cannot be empty");
        }

        try
        {
            // There is no check that the position exists, so an unknown ID gives Success with
            // whatever list the repository returns, in the repository's order.
            var employees = await _employeeRepository.GetByPositionAsync(positionId);

            var dtos = employees.Select(MapEmployeeToListDto).ToList();

            await _unitOfWork.SaveChangesAsync();
            return Result<List<EmployeeListDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting employees for position: {PositionId}", positionId);
            throw;
        }
    }

    /// <summary>
    /// Maps Position entity to PositionDto.
    /// </summary>
    private static PositionDto MapToDto(Position position)
    {
        // EmployeeCount excludes UserOnly and Terminated employees via PositionStaffing. For
        // example, three employees of whom one is Terminated and one is UserOnly give a count of
        // 1. DepartmentName is null when Department is not set.
        return new PositionDto(
            position.Id,
            position.Title,
            position.Code,
            position.Description,
            position.DepartmentId,
            position.Department?.Name,
            position.MinSalary,
            position.MaxSalary,
            position.Currency,
            position.IsActive,
            position.Qualifications,
            position.RequiredExperienceYears,
            PositionStaffing.CountAssignedEmployees(position),
            position.CreatedAt
        );
    }

    /// <summary>
    /// Maps Employee entity to EmployeeListDto.
    /// </summary>
    private static EmployeeListDto MapEmployeeToListDto(Employee employee)
    {
        // Status and type are sent both as enum values and as their ToString names. Department and
        // position names are null when those navigations are not set.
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

    /// <summary>
    /// Unlike the other public methods, this one neither calls SaveChangesAsync nor rethrows; an
    /// exception is logged and returned as a Failure carrying its message.
    /// </summary>
    public async Task<Result<string>> GetNextCodeAsync()
    {
        _logger.LogInformation("Getting next position code");

        try
        {
            var nextCode = await _positionRepository.GetNextPositionCodeAsync();
            return Result<string>.Success(nextCode);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting next position code");
            return Result<string>.Failure($"Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Trims the requested code and keeps it only if it is non-blank and not already used; a null,
    /// blank or taken code is replaced by the repository's next generated code. For example, " PM-7
    /// " becomes "PM-7" if that code is free.
    /// </summary>
    private async Task<string> ResolveCreateCodeAsync(string? requestedCode)
    {
        var code = requestedCode?.Trim();
        if (string.IsNullOrWhiteSpace(code) || await _positionRepository.CodeExistsAsync(code, null))
        {
            return await _positionRepository.GetNextPositionCodeAsync();
        }

        return code;
    }
}
