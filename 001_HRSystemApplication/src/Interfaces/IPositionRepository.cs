/*
 * Adds position lookups to the generic repository: by code, by department, by active state and for
 * select lists. It also checks whether a code exists and produces the next code.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IPositionRepository : IRepository<Position>
{
    Task<Position?> GetByCodeAsync(string code);
    Task<List<Position>> GetByDepartmentAsync(Guid departmentId);
    Task<List<Position>> GetAllWithEmployeeCountAsync();
    Task<List<Position>> GetActiveAsync();
    /// <summary>
    /// excludeId defaults to null, so by default no position is left out of the code check.
    /// </summary>
    Task<bool> CodeExistsAsync(string code, Guid? excludeId = null);
    Task<string> GetNextPositionCodeAsync();
    Task<List<Position>> GetForSelectAsync();
}
