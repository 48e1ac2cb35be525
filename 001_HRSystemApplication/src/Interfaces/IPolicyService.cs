/*
 * Exposes policy reads and writes as Result-wrapped DTOs. Collections come back as list DTOs,
 * while single reads, creates and updates return the full policy DTO.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IPolicyService
{
    Task<Result<PolicyDto>> GetByIdAsync(Guid id);
    Task<Result<PagedResult<PolicyListDto>>> GetPagedAsync(PolicyFilterDto filter);
    Task<Result<List<PolicyListDto>>> GetByStatusAsync(PolicyStatus status);
    Task<Result<List<PolicyListDto>>> GetActiveAsync();
    /// <summary>
    /// Unlike the repository search, no limit argument is exposed here.
    /// </summary>
    Task<Result<List<PolicyListDto>>> SearchAsync(string searchTerm);
    Task<Result<PolicyDto>> CreateAsync(CreatePolicyDto dto);
    /// <summary>
    /// Takes no separate id argument, unlike GetByIdAsync and DeleteAsync.
    /// </summary>
    Task<Result<PolicyDto>> UpdateAsync(UpdatePolicyDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
}
