using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Onboarding templates with their task definitions; deleting one only marks it deleted.
/// </summary>
public class OnboardingRepository : Repository<OnboardingTemplate>, IOnboardingRepository
{
    public OnboardingRepository(TenantDbContext context) : base(context) { }

    private IQueryable<OnboardingTemplate> Templates => Set.Include(t => t.TaskDefinitions);

    public override Task<OnboardingTemplate?> GetByIdAsync(Guid id) => Templates.FirstOrDefaultAsync(t => t.Id == id);

    public override Task<List<OnboardingTemplate>> GetAllAsync() =>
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
    public Task<OnboardingTemplate?> GetActiveDefaultAsync() =>
        Templates.Where(t => t.IsActive && !t.IsDeleted)
            .OrderBy(t => t.CreatedAt).ThenBy(t => t.Name)
            .FirstOrDefaultAsync();
}
