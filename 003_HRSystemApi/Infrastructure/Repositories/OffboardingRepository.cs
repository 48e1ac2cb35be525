using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Offboarding templates with their task definitions; deleting one only marks it deleted.
/// </summary>
public class OffboardingRepository : Repository<OffboardingTemplate>, IOffboardingRepository
{
    public OffboardingRepository(TenantDbContext context) : base(context) { }

    private IQueryable<OffboardingTemplate> Templates => Set.Include(t => t.TaskDefinitions);

    public override Task<OffboardingTemplate?> GetByIdAsync(Guid id) => Templates.FirstOrDefaultAsync(t => t.Id == id);

    public override Task<List<OffboardingTemplate>> GetAllAsync() =>
        Templates.Where(t => !t.IsDeleted).OrderBy(t => t.Name).ToListAsync();

    public override async Task DeleteAsync(Guid id)
    {
        var template = await Set.FindAsync(id);
        if (template is null)
            return;
        template.IsDeleted = true;
        await Context.SaveChangesAsync();
    }

    /// <summary>
    /// Templates carry no default flag, so the default is the oldest active template not deleted.
    /// </summary>
    public Task<OffboardingTemplate?> GetActiveDefaultAsync() =>
        Templates.Where(t => t.IsActive && !t.IsDeleted)
            .OrderBy(t => t.CreatedAt).ThenBy(t => t.Name)
            .FirstOrDefaultAsync();
}
