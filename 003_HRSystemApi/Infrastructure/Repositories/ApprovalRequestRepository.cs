/*
 * Reads and writes approval requests directly through TenantDbContext. Detail reads eager-load
 * template steps, actions with their actors, and the requester with their employee, split into
 * separate SQL queries. The inbox page and its count share PendingFor, so both apply the same
 * rule; the count runs on the bare set without includes. Each write saves at once.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Approval requests with their template steps, actions and actors; the inbox holds pending requests whose current step the user may act on.
/// </summary>
public class ApprovalRequestRepository : IApprovalRequestRepository
{
    private readonly TenantDbContext _context;

    public ApprovalRequestRepository(TenantDbContext context) => _context = context;

    private DbSet<ApprovalRequest> Requests => _context.Set<ApprovalRequest>();

    private IQueryable<ApprovalRequest> Detailed => Requests
        .Include(r => r.WorkflowTemplate).ThenInclude(t => t!.Steps)
        .Include(r => r.Actions).ThenInclude(a => a.ActorUser)
        .Include(r => r.Requester).ThenInclude(u => u!.Employee)
        .AsSplitQuery();

    /// <summary>
    /// When no request has this id, the result is null.
    /// </summary>
    public async Task<ApprovalRequest> GetByIdAsync(Guid id) =>
        (await Detailed.FirstOrDefaultAsync(r => r.Id == id))!;

    /// <summary>
    /// A later submission of the same entity wins; CreatedAt breaks ties between equal SubmittedAt
    /// values.
    /// </summary>
    public async Task<ApprovalRequest> GetByEntityAsync(ApprovalEntityType entityType, Guid entityId) =>
        (await Detailed.Where(r => r.EntityType == entityType && r.EntityId == entityId)
            .OrderByDescending(r => r.SubmittedAt).ThenByDescending(r => r.CreatedAt)
            .FirstOrDefaultAsync())!;

    /// <summary>
    /// Example of the current-step rule: with steps of StepOrder 10, 20 and 30 and CurrentStepIndex
    /// 1, only step 20 has exactly one step ordered before it, so it is current; gaps in StepOrder
    /// do not matter. Page and size are clamped as in ToPagedResultAsync, and the Id tie-break
    /// keeps pages stable.
    /// </summary>
    public Task<List<ApprovalRequest>> GetPendingForUserAsync(Guid userId, List<Guid> roleIds, int page, int pageSize)
    {
        page = Math.Max(page, 1);
        pageSize = pageSize < 1 ? 20 : pageSize;
        return PendingFor(Detailed, userId, roleIds)
            .OrderByDescending(r => r.SubmittedAt).ThenBy(r => r.Id)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .ToListAsync();
    }

    /// <summary>
    /// Counts the same requests the inbox pages through.
    /// </summary>
    public Task<int> CountPendingForUserAsync(Guid userId, List<Guid> roleIds) =>
        PendingFor(Requests, userId, roleIds).CountAsync();

    public async Task<ApprovalRequest> AddAsync(ApprovalRequest request)
    {
        Requests.Add(request);
        await _context.SaveChangesAsync();
        return request;
    }

    public async Task UpdateAsync(ApprovalRequest request)
    {
        if (_context.Entry(request).State == EntityState.Detached)
            Requests.Update(request);
        await _context.SaveChangesAsync();
    }

    public async Task<ApprovalAction> AddActionAsync(ApprovalAction action)
    {
        _context.Set<ApprovalAction>().Add(action);
        await _context.SaveChangesAsync();
        return action;
    }

    /// <summary>
    /// Only requests still Pending count; approved or rejected ones do not.
    /// </summary>
    public Task<bool> HasPendingRequestsForTemplateAsync(Guid workflowTemplateId) =>
        Requests.AnyAsync(r => r.WorkflowTemplateId == workflowTemplateId && r.Status == ApprovalStatus.Pending);

    /// <summary>
    /// The current step is the one with CurrentStepIndex steps ordered before it. The user may act on it when
    /// it needs no role or one of theirs and, unless it allows self-approval, they did not submit the request.
    /// </summary>
    private static IQueryable<ApprovalRequest> PendingFor(IQueryable<ApprovalRequest> query, Guid userId, List<Guid> roleIds) =>
        query.Where(r => r.Status == ApprovalStatus.Pending
            && r.WorkflowTemplate!.Steps.Any(s =>
                r.WorkflowTemplate.Steps.Count(o => o.StepOrder < s.StepOrder) == r.CurrentStepIndex
                && (s.RequiredRoleId == null || roleIds.Contains(s.RequiredRoleId.Value))
                && (s.AllowSelfApproval || r.RequesterId != userId)));
}
