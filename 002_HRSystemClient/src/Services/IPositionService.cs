/*
 * Declares client calls for job positions: a select list, the full list, create, update, delete,
 * and fetching the next position code as a string.
 */
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public interface IPositionService
{
    Task<List<PositionSelectDto>?> GetPositionsForSelectAsync();
    Task<List<PositionDto>?> GetAllPositionsAsync();
    Task<PositionDto?> CreatePositionAsync(CreatePositionDto dto);
    Task<PositionDto?> UpdatePositionAsync(UpdatePositionDto dto);
    Task<bool> DeletePositionAsync(Guid id);
    Task<string?> GetNextPositionCodeAsync();
}
