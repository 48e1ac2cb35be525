/*
 * Declares work shift calls: all or only active shifts, lookup by id, create and update from their
 * DTOs, and delete by id returning a bool.
 */
using System.Net.Http.Json;
using HRSystem.Application.DTOs.WorkShift;

namespace HRSystem.Client.Services;

public interface IWorkShiftService
{
    Task<List<WorkShiftDto>?> GetAllAsync();
    Task<List<WorkShiftDto>?> GetActiveAsync();
    Task<WorkShiftDto?> GetByIdAsync(Guid id);
    Task<WorkShiftDto?> CreateAsync(CreateWorkShiftDto dto);
    Task<WorkShiftDto?> UpdateAsync(UpdateWorkShiftDto dto);
    Task<bool> DeleteAsync(Guid id);
}
