/*
 * Extends the generic policy repository with lookups by status, by category and by active state,
 * plus a filtered page and a text search.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface IPolicyRepository : IRepository<Policy>
{
    Task<List<Policy>> GetByStatusAsync(PolicyStatus status);
    Task<List<Policy>> GetByCategoryAsync(string category);
    Task<List<Policy>> GetActiveAsync();
    Task<PagedResult<Policy>> GetPagedAsync(PolicyFilterDto filter);
    /// <summary>
    /// The limit parameter defaults to 20 when the caller omits it.
    /// </summary>
    Task<List<Policy>> SearchAsync(string searchTerm, int limit = 20);
}
