/*
 * Stores and reads onboarding runs directly on the tenant context, each run loaded with its tasks,
 * template and employee. Every write saves immediately. Updates attach an entity only when the
 * context is not tracking it yet, so runs loaded through this repository are saved as they stand.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Onboarding runs, always with their tasks, template and employee.
/// </summary>
public class OnboardingInstanceRepository : IOnboardingInstanceRepository
{
    private readonly TenantDbContext _context;

    public OnboardingInstanceRepository(TenantDbContext context) => _context = context;

    private IQueryable<OnboardingInstance> Instances => _context.Set<OnboardingInstance>()
        .Include(i => i.Tasks)
        .Include(i => i.Template)
        .Include(i => i.Employee);

    public Task<OnboardingInstance?> GetByIdAsync(Guid id) => Instances.FirstOrDefaultAsync(i => i.Id == id);

    /// <summary>
    /// When an employee has several runs, the one created last is returned.
    /// </summary>
    public Task<OnboardingInstance?> GetByEmployeeAsync(Guid employeeId) =>
        Instances.Where(i => i.EmployeeId == employeeId)
            .OrderByDescending(i => i.CreatedAt)
            .FirstOrDefaultAsync();

    public async Task<OnboardingInstance> AddAsync(OnboardingInstance instance)
    {
        _context.Set<OnboardingInstance>().Add(instance);
        await _context.SaveChangesAsync();
        return instance;
    }

    public async Task UpdateAsync(OnboardingInstance instance)
    {
        // Changes to a tracked instance are already recorded; only a detached one needs Update,
        // which marks it and the entities reachable from it for saving.
        if (_context.Entry(instance).State == EntityState.Detached)
            _context.Set<OnboardingInstance>().Update(instance);
        await _context.SaveChangesAsync();
    }

    public async Task<OnboardingTaskItem?> UpdateTaskAsync(OnboardingTaskItem task)
    {
        if (_context.Entry(task).State == EntityState.Detached)
        {
            // A detached task whose Id has no row gives null here, rather than SaveChanges
            // updating nothing and throwing a DbUpdateConcurrencyException.
            if (!await _context.Set<OnboardingTaskItem>().AnyAsync(t => t.Id == task.Id))
                return null;
            _context.Set<OnboardingTaskItem>().Update(task);
        }
        await _context.SaveChangesAsync();
        return task;
    }

    public Task<bool> HasInstancesForTemplateAsync(Guid templateId) =>
        _context.Set<OnboardingInstance>().AnyAsync(i => i.TemplateId == templateId);
}
