/*
 * Manages leave policy records through a repository and a unit of work: read methods fetch
 * policies and map each one to LeavePolicyDto, while create, update and delete validate input,
 * change the repository, then commit with SaveChangesAsync. Every public method returns a Result,
 * using Failure for rejected input or a missing policy and Success otherwise. Unexpected
 * exceptions are logged and rethrown rather than turned into failures. SeedDefaultsAsync fills a
 * store with no active policies with six defaults, and MapToDto is the single conversion shared by
 * all methods that return policies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.LeavePolicy;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Service implementation for leave policy configuration management
/// </summary>
public class LeavePolicyService : ILeavePolicyService
{
    /// <summary>
    /// Source of LeavePolicy entities; the methods stage adds, updates and deletes on it and then
    /// commit through _unitOfWork.
    /// </summary>
    private readonly ILeavePolicyRepository _leavePolicyRepository;
    private readonly ILogger<LeavePolicyService> _logger;
    /// <summary>
    /// Commits staged repository changes; each public method calls SaveChangesAsync once on its
    /// success path, after its repository calls.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public LeavePolicyService(
        ILeavePolicyRepository leavePolicyRepository,
        ILogger<LeavePolicyService> logger,
        IUnitOfWork unitOfWork)
    {
        _leavePolicyRepository = leavePolicyRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    #region Query Operations

    /// <summary>
    /// Returns all policies, active or not, in the order the repository yields them; an empty store
    /// gives a Success with an empty list.
    /// </summary>
    public async Task<Result<List<LeavePolicyDto>>> GetAllAsync()
    {
        try
        {
            var policies = await _leavePolicyRepository.GetAllAsync();
            await _unitOfWork.SaveChangesAsync();
            return Result<List<LeavePolicyDto>>.Success(policies.Select(MapToDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting leave policies");
            // A bare throw keeps the original stack trace, so callers see an exception, not a
            // Failure result, for storage errors; the other methods rethrow the same way.
            throw;
        }
    }

    /// <summary>
    /// Unlike GetAllAsync, only the policies the repository reports as active are returned.
    /// </summary>
    public async Task<Result<List<LeavePolicyDto>>> GetActiveAsync()
    {
        try
        {
            var policies = await _leavePolicyRepository.GetAllActiveAsync();
            await _unitOfWork.SaveChangesAsync();
            return Result<List<LeavePolicyDto>>.Success(policies.Select(MapToDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting active leave policies");
            throw;
        }
    }

    /// <summary>
    /// Guid.Empty is rejected before any repository call; an unknown id yields a Failure that
    /// embeds the id, and SaveChangesAsync is skipped on that path.
    /// </summary>
    public async Task<Result<LeavePolicyDto>> GetByIdAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            return Result<LeavePolicyDto>.Failure("Policy ID cannot be empty");
        }

        try
        {
            var policy = await _leavePolicyRepository.GetByIdAsync(id);
            if (policy is null)
            {
                return Result<LeavePolicyDto>.Failure($"Policy '{id}' not found");
            }
            await _unitOfWork.SaveChangesAsync();
            return Result<LeavePolicyDto>.Success(MapToDto(policy));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting leave policy {Id}", id);
            throw;
        }
    }

    /// <summary>
    /// Filters to active policies of one category; a category with none returns Success with an
    /// empty list, not a Failure.
    /// </summary>
    public async Task<Result<List<LeavePolicyDto>>> GetByCategoryAsync(Domain.Enums.LeaveCategory category)
    {
        try
        {
            var policies = await _leavePolicyRepository.GetActiveByCategoryAsync(category);
            await _unitOfWork.SaveChangesAsync();
            return Result<List<LeavePolicyDto>>.Success(policies.Select(MapToDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting leave policies for category {Category}", category);
            throw;
        }
    }

    #endregion

    #region Command Operations

    /// <summary>
    /// Validation runs outside the try block, so each rule returns a Failure without logging, and
    /// checking stops at the first broken rule. Zero passes every numeric check, and null optional
    /// values skip theirs. Example: AnnualEntitlement 0 with MaxCarryOver -1 gets past the
    /// entitlement check and returns the carry-over message.
    /// </summary>
    public async Task<Result<LeavePolicyDto>> CreateAsync(CreateLeavePolicyDto dto)
    {
        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            return Result<LeavePolicyDto>.Failure("Policy name is required");
        }

        if (dto.AnnualEntitlement < 0)
        {
            return Result<LeavePolicyDto>.Failure("Annual entitlement cannot be negative");
        }

        if (dto.MaxCarryOver.HasValue && dto.MaxCarryOver.Value < 0)
        {
            return Result<LeavePolicyDto>.Failure("Max carry over cannot be negative");
        }

        if (dto.MinTenureMonths.HasValue && dto.MinTenureMonths.Value < 0)
        {
            return Result<LeavePolicyDto>.Failure("Min tenure months cannot be negative");
        }

        if (dto.AccrualFrequencyMonths.HasValue && dto.AccrualFrequencyMonths.Value < 0)
        {
            return Result<LeavePolicyDto>.Failure("Accrual frequency months cannot be negative");
        }

        if (dto.SortOrder < 0)
        {
            return Result<LeavePolicyDto>.Failure("Sort order cannot be negative");
        }

        try
        {
            // New policies always start active whatever the input says; Description may be null or
            // blank, since only Name is checked.
            var policy = new LeavePolicy
            {
                Name = dto.Name,
                Description = dto.Description,
                Category = dto.Category,
                EntitlementType = dto.EntitlementType,
                AnnualEntitlement = dto.AnnualEntitlement,
                MaxCarryOver = dto.MaxCarryOver,
                MinTenureMonths = dto.MinTenureMonths,
                AccrualFrequencyMonths = dto.AccrualFrequencyMonths,
                SortOrder = dto.SortOrder,
                IsActive = true
            };

            await _leavePolicyRepository.AddAsync(policy);

            // AddAsync only stages the entity; the returned DTO is built from the same instance
            // after the commit.
            await _unitOfWork.SaveChangesAsync();
            return Result<LeavePolicyDto>.Success(MapToDto(policy));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating leave policy");
            throw;
        }
    }

    /// <summary>
    /// Checks for a non-empty Id first, then applies the same rules in the same order as
    /// CreateAsync, all before loading the policy.
    /// </summary>
    public async Task<Result<LeavePolicyDto>> UpdateAsync(UpdateLeavePolicyDto dto)
    {
        if (dto.Id == Guid.Empty)
        {
            return Result<LeavePolicyDto>.Failure("Policy ID cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            return Result<LeavePolicyDto>.Failure("Policy name is required");
        }

        if (dto.AnnualEntitlement < 0)
        {
            return Result<LeavePolicyDto>.Failure("Annual entitlement cannot be negative");
        }

        if (dto.MaxCarryOver.HasValue && dto.MaxCarryOver.Value < 0)
        {
            return Result<LeavePolicyDto>.Failure("Max carry over cannot be negative");
        }

        if (dto.MinTenureMonths.HasValue && dto.MinTenureMonths.Value < 0)
        {
            return Result<LeavePolicyDto>.Failure("Min tenure months cannot be negative");
        }

        if (dto.AccrualFrequencyMonths.HasValue && dto.AccrualFrequencyMonths.Value < 0)
        {
            return Result<LeavePolicyDto>.Failure("Accrual frequency months cannot be negative");
        }

        if (dto.SortOrder < 0)
        {
            return Result<LeavePolicyDto>.Failure("Sort order cannot be negative");
        }

        try
        {
            // Loading first lets a missing id return a Failure instead of reaching UpdateAsync;
            // the loaded entity is then overwritten field by field.
            var policy = await _leavePolicyRepository.GetByIdAsync(dto.Id);
            if (policy is null)
            {
                return Result<LeavePolicyDto>.Failure($"Policy '{dto.Id}' not found");
            }

            // Every editable field is replaced, nullable ones included, so a null MaxCarryOver in
            // the input clears the stored value rather than keeping it.
            policy.Name = dto.Name;
            policy.Description = dto.Description;
            policy.Category = dto.Category;
            policy.EntitlementType = dto.EntitlementType;
            policy.AnnualEntitlement = dto.AnnualEntitlement;
            policy.MaxCarryOver = dto.MaxCarryOver;
            policy.MinTenureMonths = dto.MinTenureMonths;
            policy.AccrualFrequencyMonths = dto.AccrualFrequencyMonths;
            // IsActive is taken from the input here; this is the only path in this service that
            // can deactivate or reactivate a policy.
            policy.IsActive = dto.IsActive;
            policy.SortOrder = dto.SortOrder;

            await _leavePolicyRepository.UpdateAsync(policy);

            await _unitOfWork.SaveChangesAsync();
            return Result<LeavePolicyDto>.Success(MapToDto(policy));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating leave policy {Id}", dto.Id);
            throw;
        }
    }

    /// <summary>
    /// The lookup before DeleteAsync reports a missing policy as a Failure; deletion itself is by
    /// id, and success is always reported as true.
    /// </summary>
    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            return Result<bool>.Failure("Policy ID cannot be empty");
        }

        try
        {
            var policy = await _leavePolicyRepository.GetByIdAsync(id);
            if (policy is null)
            {
                return Result<bool>.Failure($"Policy '{id}' not found");
            }

            await _leavePolicyRepository.DeleteAsync(id);

            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting leave policy {Id}", id);
            throw;
        }
    }

    /// <summary>
    /// Returns Success(true) both when defaults were added and when nothing was needed, so callers
    /// cannot tell the two cases apart from the result.
    /// </summary>
    public async Task<Result<bool>> SeedDefaultsAsync()
    {
        try
        {
            var existingPolicies = await _leavePolicyRepository.GetAllActiveAsync();
            // Only active policies are counted, so a store that holds nothing but inactive
            // policies still receives the full default set.
            if (existingPolicies.Count > 0)
            {
                await _unitOfWork.SaveChangesAsync();
                return Result<bool>.Success(true);
            }

            // One policy per category, with the days LeaveService falls back to without one.
            var defaults = new List<LeavePolicy>
            {
                new() { Name = "Annual Leave", Category = LeaveCategory.Annual, EntitlementType = EntitlementType.Fixed, AnnualEntitlement = 25, SortOrder = 1, IsActive = true },
                new() { Name = "Sick Leave", Category = LeaveCategory.Sick, EntitlementType = EntitlementType.Fixed, AnnualEntitlement = 10, SortOrder = 2, IsActive = true },
                new() { Name = "Casual Leave", Category = LeaveCategory.Casual, EntitlementType = EntitlementType.Fixed, AnnualEntitlement = 5, SortOrder = 3, IsActive = true },
                new() { Name = "Personal Leave", Category = LeaveCategory.Personal, EntitlementType = EntitlementType.Fixed, AnnualEntitlement = 5, SortOrder = 4, IsActive = true },
                new() { Name = "Maternity Leave", Category = LeaveCategory.Maternity, EntitlementType = EntitlementType.Fixed, AnnualEntitlement = 90, SortOrder = 5, IsActive = true },
                new() { Name = "Unpaid Leave", Category = LeaveCategory.Unpaid, EntitlementType = EntitlementType.Fixed, AnnualEntitlement = 30, SortOrder = 6, IsActive = true }
            };

            // All six defaults are staged first and then committed together by the single
            // SaveChangesAsync call below.
            foreach (var policy in defaults)
            {
                await _leavePolicyRepository.AddAsync(policy);
            }

            _logger.LogInformation("Seeded {Count} default leave policies", defaults.Count);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error seeding default leave policies");
            throw;
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// The arguments are positional, so their order must match the LeavePolicyDto constructor;
    /// reordering either side could swap values between parameters of matching types without any
    /// compile error.
    /// </summary>
    private static LeavePolicyDto MapToDto(LeavePolicy p) => new(
        p.Id,
        p.Name,
        p.Description,
        p.Category,
        p.EntitlementType,
        p.AnnualEntitlement,
        p.MaxCarryOver,
        p.MinTenureMonths,
        p.AccrualFrequencyMonths,
        p.IsActive,
        p.SortOrder,
        p.CreatedAt
    );

    #endregion
}
