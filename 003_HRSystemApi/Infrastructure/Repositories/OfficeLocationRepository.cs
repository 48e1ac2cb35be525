/*
 * Manages the office locations used for check-in: active lists and a paged search with the default
 * placed first, lookup of the default, and clearing of default flags so a new default can be set
 * without leaving two.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Office locations used for check-in geofencing, at most one of them the default.
/// </summary>
public class OfficeLocationRepository : Repository<OfficeLocation>, IOfficeLocationRepository
{
    public OfficeLocationRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Descending on IsDefault puts true before false, so the default leads and the rest follow by
    /// name.
    /// </summary>
    public Task<List<OfficeLocation>> GetActiveAsync() =>
        Set.AsNoTracking().Where(l => l.IsActive)
            .OrderByDescending(l => l.IsDefault).ThenBy(l => l.Name)
            .ToListAsync();

    /// <summary>
    /// An inactive default is not returned; if several active ones are flagged, the alphabetically
    /// first wins.
    /// </summary>
    public Task<OfficeLocation?> GetDefaultAsync() =>
        Set.Where(l => l.IsDefault && l.IsActive).OrderBy(l => l.Name).FirstOrDefaultAsync();

    public async Task<PagedResult<OfficeLocation>> GetPagedAsync(int page = 1, int pageSize = 20, string? searchTerm = null)
    {
        var query = Set.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            var pattern = SearchPattern.Contains(searchTerm.Trim());
            // ILike is PostgreSQL's case-insensitive match; a location with a null Address can
            // still match on its Name.
            query = query.Where(l => EF.Functions.ILike(l.Name, pattern, SearchPattern.Escape) || EF.Functions.ILike(l.Address!, pattern, SearchPattern.Escape));
        }

        return await query.OrderByDescending(l => l.IsDefault).ThenBy(l => l.Name).ThenBy(l => l.Id)
            .ToPagedResultAsync(page, pageSize);
    }

    public async Task ClearDefaultFlagsAsync(Guid? exceptId = null)
    {
        // Loads the flagged rows tracked so the changes below are saved; exceptId keeps that one
        // location's flag, and null clears every flag.
        var defaults = await Set.Where(l => l.IsDefault && (exceptId == null || l.Id != exceptId)).ToListAsync();
        if (defaults.Count == 0)
            return;
        foreach (var location in defaults)
        {
            location.IsDefault = false;
            location.UpdatedAt = DateTime.UtcNow;
        }
        await Context.SaveChangesAsync();
    }
}
