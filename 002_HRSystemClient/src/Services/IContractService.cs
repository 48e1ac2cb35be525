/*
 * Employment contract calls: lookup by id, by employee, or the current contract, plus create,
 * update, delete, renew from a new contract DTO, and terminate with an optional reason.
 */
using HRSystem.Application.DTOs.Contract;

namespace HRSystem.Client.Services;

public interface IContractService
{
    Task<ContractDto?> GetByIdAsync(Guid id);
    /// <summary>
    /// Returns a non-nullable list, unlike the other lookups here.
    /// </summary>
    Task<List<ContractDto>> GetByEmployeeAsync(Guid employeeId);
    Task<ContractDto?> GetCurrentByEmployeeAsync(Guid employeeId);
    Task<ContractDto?> CreateAsync(CreateContractDto dto);
    Task<ContractDto?> UpdateAsync(UpdateContractDto dto);
    Task<bool> DeleteAsync(Guid id);
    Task<ContractDto?> RenewAsync(Guid id, CreateContractDto dto);
    Task<bool> TerminateAsync(Guid id, string? reason);
}
