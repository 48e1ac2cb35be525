/*
 * Workflow templates on top of the generic repository: each read loads the steps, and lists are
 * ordered by name, then Id. Finding active templates filters active, non-deleted templates in the
 * database, then matches the entity type in memory, since ApplicableEntityTypes is plain text.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Approval workflow templates with their steps; deleting one only marks it deleted, so past requests keep it.
/// </summary>
public class ApprovalWorkflowRepository : Repository<ApprovalWorkflowTemplate>, IApprovalWorkflowRepository
{
    public ApprovalWorkflowRepository(TenantDbContext context) : base(context) { }

    private IQueryable<ApprovalWorkflowTemplate> WithSteps => Set.Include(t => t.Steps);

    public override Task<ApprovalWorkflowTemplate?> GetByIdAsync(Guid id) => WithSteps.FirstOrDefaultAsync(t => t.Id == id);

    public override Task<List<ApprovalWorkflowTemplate>> GetAllAsync() =>
        WithSteps.OrderBy(t => t.Name).ThenBy(t => t.Id).ToListAsync();

    public override async Task DeleteAsync(Guid id)
    {
        // An unknown id is a no-op.
        var template = await Set.FirstOrDefaultAsync(t => t.Id == id);
        if (template is null)
            return;
        // The template is also deactivated, so GetActiveTemplatesAsync no longer returns it.
        template.IsDeleted = true;
        template.IsActive = false;
        template.UpdatedAt = DateTime.UtcNow;
        await Context.SaveChangesAsync();
    }

    /// <summary>
    /// ApplicableEntityTypes is a comma-separated list of entity type names or numbers.
    /// </summary>
    public async Task<List<ApprovalWorkflowTemplate>> GetActiveTemplatesAsync(ApprovalEntityType entityType)
    {
        var active = await WithSteps.Where(t => t.IsActive && !t.IsDeleted)
            .OrderBy(t => t.Name).ThenBy(t => t.Id)
            .ToListAsync();
        // Each entry is trimmed and parsed case-insensitively as a name or a number; empty entries
        // are skipped, and an entry that does not parse matches nothing.
        return active.Where(t => t.ApplicableEntityTypes
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Any(name => Enum.TryParse<ApprovalEntityType>(name, true, out var type) && type == entityType))
            .ToList();
    }
}
