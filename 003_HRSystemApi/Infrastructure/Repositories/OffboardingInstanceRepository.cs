/*
 * Stores and reads offboarding runs directly on the tenant context, loading each run with its
 * tasks, template and employee. Each write saves at once. Updates attach an entity only when the
 * context is not already tracking it, so runs loaded here are saved as they are.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Offboarding runs, always with their tasks, template and employee.
/// </summary>
public class OffboardingInstanceRepository : IOffboardingInstanceRepository
{
    private readonly TenantDbContext _context;

    public OffboardingInstanceRepository(TenantDbContext context) => _context = context;

    private IQueryable<OffboardingInstance> Instances => _context.Set<OffboardingInstance>()
        .Include(i => i.Tasks)
        .Include(i => i.Template)
        .Include(i => i.Employee);

    public Task<OffboardingInstance?> GetByIdAsync(Guid id) => Instances.FirstOrDefaultAsync(i => i.Id == id);

    /// <summary>
    /// With several runs for one employee, the most recently created one is returned.
    /// </summary>
    public Task<OffboardingInstance?> GetByEmployeeAsync(Guid employeeId) =>
        Instances.Where(i => i.EmployeeId == employeeId)
            .OrderByDescending(i => i.CreatedAt)
            .FirstOrDefaultAsync();

    public async Task<OffboardingInstance> AddAsync(OffboardingInstance instance)
    {
        _context.Set<OffboardingInstance>().Add(instance);
        await _context.SaveChangesAsync();
        return instance;
    }

    public async Task UpdateAsync(OffboardingInstance instance)
    {
        // A tracked instance already has its changes recorded; Update is needed only for a
        // detached one, and it marks that entity and the entities reachable from it for saving.
        if (_context.Entry(instance).State == EntityState.Detached)
            _context.Set<OffboardingInstance>().Update(instance);
        await _context.SaveChangesAsync();
    }

    public async Task<OffboardingTaskItem?> UpdateTaskAsync(OffboardingTaskItem task)
    {
        if (_context.Entry(task).State == EntityState.Detached)
        {
            // Returns null when no row has this Id, instead of letting SaveChanges find nothing to
            // update and throw a DbUpdateConcurrencyException.
            if (!await _context.Set<OffboardingTaskItem>().AnyAsync(t => t.Id == task.Id))
                return null;
            _context.Set<OffboardingTaskItem>().Update(task);
        }
        await _context.SaveChangesAsync();
        return task;
    }

    public Task<bool> HasInstancesForTemplateAsync(Guid templateId) =>
        _context.Set<OffboardingInstance>().AnyAsync(i => i.TemplateId == templateId);
}
