/*
 * Declares office location operations that return DTOs in Result wrappers; paging defaults to page
 * 1 with 20 items and an optional search term.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;

namespace HRSystem.Application.Interfaces;

public interface IOfficeLocationService
{
    Task<Result<OfficeLocationDto>> GetByIdAsync(Guid id);
    Task<Result<List<OfficeLocationDto>>> GetActiveAsync();
    Task<Result<PagedResult<OfficeLocationDto>>> GetPagedAsync(int page = 1, int pageSize = 20, string? searchTerm = null);
    Task<Result<OfficeLocationDto>> CreateAsync(CreateOfficeLocationDto dto);
    /// <summary>
    /// Update takes no separate id argument, unlike GetById and Delete.
    /// </summary>
    Task<Result<OfficeLocationDto>> UpdateAsync(UpdateOfficeLocationDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
}
