/*
 * Declares payroll component management: listing all or only active components, lookup by id or
 * code, create, update, delete, and seeding defaults.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.PayrollComponent;

namespace HRSystem.Application.Interfaces;

public interface IPayrollComponentService
{
    Task<Result<List<PayrollComponentDto>>> GetAllAsync();
    Task<Result<List<PayrollComponentDto>>> GetActiveAsync();
    Task<Result<PayrollComponentDto>> GetByIdAsync(Guid id);
    Task<Result<PayrollComponentDto>> GetByCodeAsync(string code);
    Task<Result<PayrollComponentDto>> CreateAsync(CreatePayrollComponentDto dto);
    Task<Result<PayrollComponentDto>> UpdateAsync(UpdatePayrollComponentDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
    /// <summary>
    /// SeedDefaultsAsync takes no input and reports only a bool Result.
    /// </summary>
    Task<Result<bool>> SeedDefaultsAsync();
}
