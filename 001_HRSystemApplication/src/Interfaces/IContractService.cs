/*
 * Declares contract operations for callers, each wrapped in a Result; the id and current-contract
 * lookups may hold a null ContractDto, while create, update and renew return one.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Contract;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service interface for Contract operations
/// </summary>
public interface IContractService
{
    Task<Result<ContractDto?>> GetByIdAsync(Guid id);
    Task<Result<List<ContractDto>>> GetByEmployeeAsync(Guid employeeId);
    Task<Result<ContractDto?>> GetCurrentByEmployeeAsync(Guid employeeId);
    Task<Result<ContractDto>> CreateAsync(CreateContractDto dto);
    Task<Result<ContractDto>> UpdateAsync(UpdateContractDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
    /// <summary>
    /// Renew takes the existing contract's id together with a full CreateContractDto for the new
    /// contract.
    /// </summary>
    Task<Result<ContractDto>> RenewAsync(Guid contractId, CreateContractDto dto);
    /// <summary>
    /// Termination takes a free-text reason and reports only a bool outcome.
    /// </summary>
    Task<Result<bool>> TerminateAsync(Guid id, string reason);
}
