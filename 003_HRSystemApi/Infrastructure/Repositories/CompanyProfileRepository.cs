/*
 * Keeps the tenant's company profile and its per-weekday business hours. Reads pick the oldest
 * profile by CreatedAt; GetAsync returns it untracked for display, and GetTrackedAsync returns it
 * tracked for editing. UpdateAsync and UpdateBusinessHoursAsync save changes whether the caller
 * holds a tracked entity or a detached copy. Business hours are upserted by profile and day in one
 * save.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// The tenant's single company profile (the oldest row when there are several) and its business hours.
/// </summary>
public class CompanyProfileRepository : ICompanyProfileRepository
{
    private readonly TenantDbContext _context;

    public CompanyProfileRepository(TenantDbContext context) => _context = context;

    private DbSet<CompanyProfile> Profiles => _context.Set<CompanyProfile>();

    private DbSet<BusinessHours> Hours => _context.Set<BusinessHours>();

    public Task<CompanyProfile?> GetAsync() => Profiles.AsNoTracking().OrderBy(p => p.CreatedAt).FirstOrDefaultAsync();

    public Task<CompanyProfile?> GetTrackedAsync() => Profiles.OrderBy(p => p.CreatedAt).FirstOrDefaultAsync();

    public Task<CompanyProfile?> GetByIdAsync(Guid id) => Profiles.FirstOrDefaultAsync(p => p.Id == id);

    public async Task<CompanyProfile> AddAsync(CompanyProfile companyProfile)
    {
        Profiles.Add(companyProfile);
        await _context.SaveChangesAsync();
        return companyProfile;
    }

    /// <summary>
    /// A tracked profile only needs the save. A detached one is copied onto an instance this
    /// context already tracks with the same Id, because attaching a second instance with a tracked
    /// key would throw. Otherwise Update attaches it with every property marked modified.
    /// </summary>
    public async Task UpdateAsync(CompanyProfile companyProfile)
    {
        if (_context.Entry(companyProfile).State == EntityState.Detached)
        {
            var tracked = Profiles.Local.FirstOrDefault(p => p.Id == companyProfile.Id);
            if (tracked is null)
                Profiles.Update(companyProfile);
            else
                _context.Entry(tracked).CurrentValues.SetValues(companyProfile);
        }
        await _context.SaveChangesAsync();
    }

    public Task<bool> ExistsAsync() => Profiles.AnyAsync();

    public Task<List<BusinessHours>> GetBusinessHoursAsync(Guid companyProfileId) =>
        Hours.AsNoTracking().Where(b => b.CompanyProfileId == companyProfileId).OrderBy(b => b.DayOfWeek).ToListAsync();

    public async Task UpdateBusinessHoursAsync(List<BusinessHours> businessHours)
    {
        // Existing rows for every profile named in the input are loaded in one query and then
        // matched in memory.
        var profileIds = businessHours.Select(b => b.CompanyProfileId).Distinct().ToList();
        var stored = await Hours.Where(b => profileIds.Contains(b.CompanyProfileId)).ToListAsync();
        foreach (var hours in businessHours)
        {
            var day = stored.FirstOrDefault(b => b.CompanyProfileId == hours.CompanyProfileId && b.DayOfWeek == hours.DayOfWeek);
            if (day is null)
            {
                Hours.Add(hours);
                // The new row also goes into stored, so a repeated day later in the same input
                // updates it instead of adding a second row.
                stored.Add(hours);
                continue;
            }
            // The caller passed the tracked row itself, so its changes are already tracked.
            // Copying would change nothing, and UpdatedAt is not stamped for it.
            if (ReferenceEquals(day, hours))
                continue;
            day.IsWorkingDay = hours.IsWorkingDay;
            day.StartTime = hours.StartTime;
            day.EndTime = hours.EndTime;
            day.BreakStartTime = hours.BreakStartTime;
            day.BreakEndTime = hours.BreakEndTime;
            day.UpdatedAt = DateTime.UtcNow;
        }
        await _context.SaveChangesAsync();
    }
}
