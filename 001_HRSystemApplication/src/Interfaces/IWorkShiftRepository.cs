using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository for WorkShift entities.
/// </summary>
public interface IWorkShiftRepository : IRepository<WorkShift>
{
    Task<List<WorkShift>> GetActiveWithEmployeeCountAsync();
    /// <summary>
    /// Answers for one shift, while the query above returns active shifts with counts.
    /// </summary>
    Task<bool> HasEmployeesAsync(Guid shiftId);
}
