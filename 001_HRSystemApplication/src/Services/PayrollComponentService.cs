/*
 * Maintains the catalogue of payroll components through a repository and a unit of work. Each
 * public method validates its input first, then reads or changes entities through the repository
 * and calls SaveChangesAsync before returning a Result. Expected problems come back as Result
 * failures: blank fields, unknown ids, duplicate codes, or attempts to change system components.
 * Any exception inside the try blocks is logged and rethrown unchanged. SeedDefaultsAsync fills an
 * empty catalogue with protected system components, which UpdateAsync and DeleteAsync then refuse
 * to touch, and callers only ever receive DTOs built by MapToDto.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.PayrollComponent;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class PayrollComponentService : IPayrollComponentService
{
    /// <summary>
    /// Every method uses both of these: the repository loads and changes components, and the unit
    /// of work commits what the repository has changed.
    /// </summary>
    private readonly IPayrollComponentRepository _componentRepository;
    private readonly ILogger<PayrollComponentService> _logger;
    private readonly IUnitOfWork _unitOfWork;

    public PayrollComponentService(
        IPayrollComponentRepository componentRepository,
        ILogger<PayrollComponentService> logger,
        IUnitOfWork unitOfWork)
    {
        _componentRepository = componentRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    public async Task<Result<List<PayrollComponentDto>>> GetAllAsync()
    {
        // Exceptions are logged and rethrown, so a caller sees a Failure result only for
        // validation and lookup cases, while repository or database errors reach it as exceptions.
        try
        {
            var components = await _componentRepository.GetAllAsync();
            await _unitOfWork.SaveChangesAsync();
            // ToList builds all DTOs here, before returning, rather than leaving a lazy projection
            // for the caller to enumerate.
            return Result<List<PayrollComponentDto>>.Success(
                components.Select(MapToDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting payroll components");
            throw;
        }
    }

    public async Task<Result<List<PayrollComponentDto>>> GetActiveAsync()
    {
        try
        {
            // Only components the repository reports as active are returned, whereas GetAllAsync
            // includes inactive ones too.
            var components = await _componentRepository.GetAllActiveAsync();
            await _unitOfWork.SaveChangesAsync();
            return Result<List<PayrollComponentDto>>.Success(
                components.Select(MapToDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting active payroll components");
            throw;
        }
    }

    public async Task<Result<PayrollComponentDto>> GetByIdAsync(Guid id)
    {
        // Guid.Empty is rejected before any repository call and outside the try block, so this
        // failure is never logged.
        if (id == Guid.Empty)
        {
            return Result<PayrollComponentDto>.Failure("Component ID cannot be empty");
        }

        try
        {
            var component = await _componentRepository.GetByIdAsync(id);
            // A missing row becomes a Failure naming the id rather than an exception, and nothing
            // is saved on that path.
            if (component == null)
            {
                return Result<PayrollComponentDto>.Failure($"Component '{id}' not found");
            }
            await _unitOfWork.SaveChangesAsync();
            return Result<PayrollComponentDto>.Success(MapToDto(component));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting payroll component {Id}", id);
            throw;
        }
    }

    public async Task<Result<PayrollComponentDto>> GetByCodeAsync(string code)
    {
        // Null, empty and whitespace-only codes are rejected here, but a code with surrounding
        // spaces is passed to the repository as given, without trimming.
        if (string.IsNullOrWhiteSpace(code))
        {
            return Result<PayrollComponentDto>.Failure("Code is required");
        }

        try
        {
            var component = await _componentRepository.GetByCodeAsync(code);
            if (component == null)
            {
                return Result<PayrollComponentDto>.Failure($"Component '{code}' not found");
            }
            await _unitOfWork.SaveChangesAsync();
            return Result<PayrollComponentDto>.Success(MapToDto(component));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting payroll component by code {Code}", code);
            throw;
        }
    }

    public async Task<Result<PayrollComponentDto>> CreateAsync(CreatePayrollComponentDto dto)
    {
        // The check order decides which single message a caller gets when several fields are bad:
        // code, then name, then sort order. For example, an empty code together with an empty name
        // reports only "Code is required".
        if (string.IsNullOrWhiteSpace(dto.Code))
        {
            return Result<PayrollComponentDto>.Failure("Code is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            return Result<PayrollComponentDto>.Failure("Name is required");
        }

        // Zero is accepted; only negative values such as -1 fail.
        if (dto.SortOrder < 0)
        {
            return Result<PayrollComponentDto>.Failure("Sort order must be greater than or equal to zero.");
        }

        try
        {
            // Uniqueness is enforced by looking the code up before inserting, and any component
            // returned for this code blocks creation.
            var existing = await _componentRepository.GetByCodeAsync(dto.Code);
            if (existing != null)
            {
                return Result<PayrollComponentDto>.Failure($"Component with code '{dto.Code}' already exists");
            }

            // New components always start active and non-system whatever the DTO holds, so within
            // this service only SeedDefaultsAsync creates protected components.
            var component = new PayrollComponent
            {
                Code = dto.Code,
                Name = dto.Name,
                Type = dto.Type,
                FormulaExpression = dto.FormulaExpression,
                FixedAmount = dto.FixedAmount,
                MinCap = dto.MinCap,
                MaxCap = dto.MaxCap,
                SortOrder = dto.SortOrder,
                IsActive = true,
                IsSystemComponent = false
            };

            await _componentRepository.AddAsync(component);
            await _unitOfWork.SaveChangesAsync();
            return Result<PayrollComponentDto>.Success(MapToDto(component));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating payroll component");
            throw;
        }
    }

    public async Task<Result<PayrollComponentDto>> UpdateAsync(UpdatePayrollComponentDto dto)
    {
        if (dto.Id == Guid.Empty)
        {
            return Result<PayrollComponentDto>.Failure("Component ID cannot be empty");
        }

        // Update needs the full set of editable fields and applies the same code, name and
        // sort-order rules as CreateAsync.
        if (string.IsNullOrWhiteSpace(dto.Code))
        {
            return Result<PayrollComponentDto>.Failure("Code is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            return Result<PayrollComponentDto>.Failure("Name is required");
        }

        if (dto.SortOrder < 0)
        {
            return Result<PayrollComponentDto>.Failure("Sort order must be greater than or equal to zero.");
        }

        try
        {
            var component = await _componentRepository.GetByIdAsync(dto.Id);
            if (component == null)
            {
                return Result<PayrollComponentDto>.Failure($"Component '{dto.Id}' not found");
            }

            // The system check runs after the existence check, so an unknown id reports "not
            // found" rather than "cannot be modified".
            if (component.IsSystemComponent)
            {
                return Result<PayrollComponentDto>.Failure("System components cannot be modified");
            }

            var existing = await _componentRepository.GetByCodeAsync(dto.Code);
            // The duplicate check skips the component's own row. Updating component A with code
            // "HRA" fails if "HRA" belongs to component B, but succeeds if A already has that
            // code.
            if (existing != null && existing.Id != dto.Id)
            {
                return Result<PayrollComponentDto>.Failure($"Component with code '{dto.Code}' already exists");
            }

            // Every editable field is overwritten from the DTO, so a null FormulaExpression or cap
            // in the DTO clears the stored value. IsSystemComponent is never assigned, so an
            // update cannot change a component's protection.
            component.Code = dto.Code;
            component.Name = dto.Name;
            component.Type = dto.Type;
            component.FormulaExpression = dto.FormulaExpression;
            component.FixedAmount = dto.FixedAmount;
            component.MinCap = dto.MinCap;
            component.MaxCap = dto.MaxCap;
            component.SortOrder = dto.SortOrder;
            // Unlike CreateAsync, the active flag comes from the caller, so a component can be
            // deactivated or reactivated here.
            component.IsActive = dto.IsActive;

            await _componentRepository.UpdateAsync(component);
            await _unitOfWork.SaveChangesAsync();
            return Result<PayrollComponentDto>.Success(MapToDto(component));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating payroll component {Id}", dto.Id);
            throw;
        }
    }

    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Component ID cannot be empty");
        }

        try
        {
            // The entity is loaded only to report "not found" and to enforce the system-component
            // rule; the delete itself is then issued by id.
            var component = await _componentRepository.GetByIdAsync(id);
            if (component == null)
            {
                return Result<bool>.Failure($"Component '{id}' not found");
            }

            if (component.IsSystemComponent)
            {
                return Result<bool>.Failure("System components cannot be deleted");
            }

            await _componentRepository.DeleteAsync(id);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting payroll component {Id}", id);
            throw;
        }
    }

    public async Task<Result<bool>> SeedDefaultsAsync()
    {
        try
        {
            // Only active components are counted, so a catalogue holding nothing but inactive
            // components is treated as empty and seeded.
            var active = await _componentRepository.GetAllActiveAsync();
            if (active.Count > 0)
            {
                // When at least one active component exists, the method returns success without
                // adding anything, so repeated calls do nothing on a populated catalogue.
                await _unitOfWork.SaveChangesAsync();
                return Result<bool>.Success(true); // Already has components
            }

            // Twelve system components are defined: six earnings, five deductions and one employer
            // cost, with SortOrder restarting at 1 within each type. BASIC, BONUS and
            // ADJUSTMENT_DEDUCT have neither a formula nor a fixed amount. Formulas are stored as
            // text and not evaluated here. Read as written, Basic = 3000 gives HRA 600, TRANSPORT
            // 150 (under the 4000 threshold), SPECIAL 420 (under the 1200 cap), TAX 540, PF 229.5
            // (under the 650 cap) and HEALTH 150.
            var defaults = new List<PayrollComponent>
            {
                // Earnings
                new() { Code = "BASIC", Name = "Basic Salary", Type = ComponentType.Earning, FixedAmount = null, FormulaExpression = null, SortOrder = 1, IsActive = true, IsSystemComponent = true },
                new() { Code = "HRA", Name = "House Rent Allowance", Type = ComponentType.Earning, FormulaExpression = "Round(Basic * 0.20, 2)", SortOrder = 2, IsActive = true, IsSystemComponent = true },
                new() { Code = "TRANSPORT", Name = "Transport Allowance", Type = ComponentType.Earning, FormulaExpression = "Basic >= 4000 ? 450 : Round(Max(0, Basic * 0.05), 2)", SortOrder = 3, IsActive = true, IsSystemComponent = true },
                new() { Code = "SPECIAL", Name = "Special Allowance", Type = ComponentType.Earning, FormulaExpression = "Min(1200, Round(Basic * 0.14, 2))", SortOrder = 4, IsActive = true, IsSystemComponent = true },
                new() { Code = "BONUS", Name = "Bonus", Type = ComponentType.Earning, FixedAmount = null, FormulaExpression = null, SortOrder = 5, IsActive = true, IsSystemComponent = true },
                new() { Code = "OVERTIME", Name = "Overtime Pay", Type = ComponentType.Earning, FormulaExpression = "Round((Basic / 173) * OvertimeHours, 2)", SortOrder = 6, IsActive = true, IsSystemComponent = true },

                // Deductions
                new() { Code = "TAX", Name = "Income Tax", Type = ComponentType.Deduction, FormulaExpression = "Round(Basic * 0.18, 2)", SortOrder = 1, IsActive = true, IsSystemComponent = true },
                new() { Code = "PF", Name = "Provident Fund", Type = ComponentType.Deduction, FormulaExpression = "Min(Round(Basic * 0.0765, 2), 650)", SortOrder = 2, IsActive = true, IsSystemComponent = true },
                new() { Code = "HEALTH", Name = "Health Insurance", Type = ComponentType.Deduction, FormulaExpression = "Basic >= 5000 ? 280 : Round(Basic * 0.05, 2)", SortOrder = 3, IsActive = true, IsSystemComponent = true },
                new() { Code = "LATE_DEDUCT", Name = "Late Deduction", Type = ComponentType.Deduction, FormulaExpression = "Round((Basic / 173) * LateHours, 2)", SortOrder = 4, IsActive = true, IsSystemComponent = true },
                new() { Code = "ADJUSTMENT_DEDUCT", Name = "Adjustment Deductions", Type = ComponentType.Deduction, FixedAmount = null, FormulaExpression = null, SortOrder = 5, IsActive = true, IsSystemComponent = true },

                // Employer
                new() { Code = "EMPLOYER_COST", Name = "Employer Cost", Type = ComponentType.EmployerCost, FormulaExpression = "Round(GrossPay * 0.15, 2)", SortOrder = 1, IsActive = true, IsSystemComponent = true }
            };

            // The components are added one by one and then saved with a single SaveChangesAsync
            // call after the log entry.
            foreach (var component in defaults)
            {
                await _componentRepository.AddAsync(component);
            }

            _logger.LogInformation("Seeded {Count} default payroll components", defaults.Count);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error seeding default payroll components");
            throw;
        }
    }

    /// <summary>
    /// The mapping is positional, so the argument order must match the PayrollComponentDto
    /// constructor; adding a field means changing both together. Neighbours of the same type, such
    /// as MinCap and MaxCap, would swap without any error if misordered.
    /// </summary>
    private static PayrollComponentDto MapToDto(PayrollComponent c) => new(
        c.Id, c.Code, c.Name, c.Type, c.FormulaExpression, c.FixedAmount,
        c.MinCap, c.MaxCap, c.SortOrder, c.IsActive, c.IsSystemComponent, c.CreatedAt);
}
