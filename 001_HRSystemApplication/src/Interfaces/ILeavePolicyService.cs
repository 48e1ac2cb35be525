/*
 * Declares leave policy operations returning Result-wrapped LeavePolicyDto values, with reads of
 * all, active, single or per-category policies plus create, update and delete.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.LeavePolicy;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service interface for LeavePolicy operations
/// </summary>
public interface ILeavePolicyService
{
    Task<Result<List<LeavePolicyDto>>> GetAllAsync();
    Task<Result<List<LeavePolicyDto>>> GetActiveAsync();
    Task<Result<LeavePolicyDto?>> GetByIdAsync(Guid id);
    Task<Result<List<LeavePolicyDto>>> GetByCategoryAsync(LeaveCategory category);
    Task<Result<LeavePolicyDto>> CreateAsync(CreateLeavePolicyDto dto);
    Task<Result<LeavePolicyDto>> UpdateAsync(UpdateLeavePolicyDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
    /// <summary>
    /// Seeding default policies takes no input and reports only a bool outcome.
    /// </summary>
    Task<Result<bool>> SeedDefaultsAsync();
}
