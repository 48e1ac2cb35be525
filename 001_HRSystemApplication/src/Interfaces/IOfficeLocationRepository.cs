/*
 * Declares office location storage with active, default, and paged searchable queries.
 */
using HRSystem.Application.Common;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IOfficeLocationRepository : IRepository<OfficeLocation>
{
    Task<List<OfficeLocation>> GetActiveAsync();
    Task<OfficeLocation?> GetDefaultAsync();
    Task<PagedResult<OfficeLocation>> GetPagedAsync(int page = 1, int pageSize = 20, string? searchTerm = null);
    /// <summary>
    /// The optional exceptId names a location that the flag clearing leaves out.
    /// </summary>
    Task ClearDefaultFlagsAsync(Guid? exceptId = null);
}
