/*
 * Declares payroll component storage with queries for active components, all or by component type,
 * and a nullable lookup by code.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IPayrollComponentRepository : IRepository<PayrollComponent>
{
    Task<List<PayrollComponent>> GetActiveByTypeAsync(ComponentType type);
    Task<List<PayrollComponent>> GetAllActiveAsync();
    Task<PayrollComponent?> GetByCodeAsync(string code);
}
