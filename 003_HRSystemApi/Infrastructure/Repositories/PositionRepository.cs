/*
 * Reads and checks job positions for the tenant database. Detail reads are tracked and load the
 * department and employees. List reads are no-tracking and sorted by title. Codes of the form
 * POS-NNN are checked for uniqueness, and the next free number is worked out in memory.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Positions, read with their department and employees so callers can name the department and count staff.
/// </summary>
public class PositionRepository : Repository<Position>, IPositionRepository
{
    private const string CodePrefix = "POS-";

    public PositionRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Tracked, so an entity from GetByIdAsync or GetByCodeAsync can be changed and saved through
    /// the same context.
    /// </summary>
    private IQueryable<Position> Detailed => Set
        .Include(p => p.Department)
        .Include(p => p.Employees);

    /// <summary>
    /// The same includes without tracking, for read-only lists.
    /// </summary>
    private IQueryable<Position> Listed => Detailed.AsNoTracking();

    public override Task<Position?> GetByIdAsync(Guid id) => Detailed.FirstOrDefaultAsync(p => p.Id == id);

    public override Task<List<Position>> GetAllAsync() => Listed.OrderBy(p => p.Title).ToListAsync();

    public Task<Position?> GetByCodeAsync(string code) => Detailed.FirstOrDefaultAsync(p => p.Code == code);

    public Task<List<Position>> GetByDepartmentAsync(Guid departmentId) =>
        Listed.Where(p => p.DepartmentId == departmentId).OrderBy(p => p.Title).ToListAsync();

    /// <summary>
    /// Returns the same list as GetAllAsync; the employee count comes from the loaded Employees
    /// collection.
    /// </summary>
    public Task<List<Position>> GetAllWithEmployeeCountAsync() => GetAllAsync();

    public Task<List<Position>> GetActiveAsync() =>
        Listed.Where(p => p.IsActive).OrderBy(p => p.Title).ToListAsync();

    /// <summary>
    /// With excludeId null, any position with the code counts. An update passes its own id so its
    /// current code does not count as a clash.
    /// </summary>
    public Task<bool> CodeExistsAsync(string code, Guid? excludeId = null) =>
        Set.AnyAsync(p => p.Code == code && (excludeId == null || p.Id != excludeId));

    public async Task<string> GetNextPositionCodeAsync()
    {
        // Only codes that start with the prefix are loaded.
        var codes = await Set.Where(p => p.Code.StartsWith(CodePrefix)).Select(p => p.Code).ToListAsync();
        // A suffix that does not parse counts as 0. DefaultIfEmpty gives 0 when no code matches.
        // For example, POS-007, POS-012 and POS-X give 12.
        var highest = codes
            .Select(c => int.TryParse(c[CodePrefix.Length..], out var n) ? n : 0)
            .DefaultIfEmpty(0)
            .Max();
        // D3 pads to at least three digits: highest 12 gives POS-013, none gives POS-001, and 999
        // gives POS-1000.
        return $"{CodePrefix}{highest + 1:D3}";
    }

    public Task<List<Position>> GetForSelectAsync() =>
        Set.AsNoTracking().Include(p => p.Department)
            .Where(p => p.IsActive)
            .OrderBy(p => p.Title)
            .ToListAsync();
}
