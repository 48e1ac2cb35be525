/*
 * Compensation change repository with an employee's full change list and their latest change, or
 * null.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface ICompensationChangeRepository : IRepository<CompensationChange>
{
    Task<List<CompensationChange>> GetByEmployeeAsync(Guid employeeId);
    Task<CompensationChange?> GetLatestByEmployeeAsync(Guid employeeId);
}
