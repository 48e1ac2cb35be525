/*
 * Reads stored documents. List queries use Listed, which is not tracked and loads the owning
 * employee, and put the newest first. GetByIdAsync is tracked for editing. GetPagedAsync runs the
 * text search, then the optional filters, then Sort, then paging. SearchAsync runs the same search
 * and caps the result count.
 */
using System.Linq.Expressions;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Stored documents, read with the employee they belong to; lists newest first.
/// </summary>
public class DocumentRepository : Repository<Document>, IDocumentRepository
{
    public DocumentRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Untracked; the employee is loaded for display.
    /// </summary>
    private IQueryable<Document> Listed => Set.AsNoTracking().Include(d => d.Employee);

    /// <summary>
    /// Tracked, so the returned document can be edited and saved.
    /// </summary>
    public override Task<Document?> GetByIdAsync(Guid id) =>
        Set.Include(d => d.Employee).FirstOrDefaultAsync(d => d.Id == id);

    public Task<List<Document>> GetByEmployeeAsync(Guid employeeId) =>
        Newest(Listed.Where(d => d.EmployeeId == employeeId)).ToListAsync();

    public Task<List<Document>> GetByCategoryAsync(DocumentCategory category) =>
        Newest(Listed.Where(d => d.Category == category)).ToListAsync();

    /// <summary>
    /// Company documents are those with no employee.
    /// </summary>
    public Task<List<Document>> GetCompanyDocumentsAsync() =>
        Newest(Listed.Where(d => d.EmployeeId == null)).ToListAsync();

    public async Task<PagedResult<Document>> GetPagedAsync(DocumentFilterDto filter)
    {
        // The search comes first; every filter after it narrows the result further.
        var query = Search(Listed, filter.SearchTerm);
        if (filter.Category.HasValue)
            query = query.Where(d => d.Category == filter.Category.Value);
        if (filter.Status.HasValue)
            query = query.Where(d => d.Status == filter.Status.Value);
        if (filter.EmployeeId.HasValue)
            query = query.Where(d => d.EmployeeId == filter.EmployeeId.Value);
        if (!string.IsNullOrWhiteSpace(filter.FileExtension))
        {
            // The extension is normalised to one leading dot, so "pdf", ".pdf" and " .pdf " all
            // become ".pdf".
            var extension = "." + filter.FileExtension.Trim().TrimStart('.');
            query = query.Where(d => d.FileName.EndsWith(extension));
        }
        // CreatedFrom and CreatedTo are both inclusive.
        if (filter.CreatedFrom.HasValue)
            query = query.Where(d => d.CreatedAt >= filter.CreatedFrom.Value);
        if (filter.CreatedTo.HasValue)
            query = query.Where(d => d.CreatedAt <= filter.CreatedTo.Value);
        if (filter.IsActive.HasValue)
            query = query.Where(d => d.IsActive == filter.IsActive.Value);

        return await Sort(query, filter.SortBy, filter.SortDescending).ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    public Task<List<Document>> SearchAsync(string searchTerm, int limit = 20) =>
        Newest(Search(Listed, searchTerm)).Take(limit).ToListAsync();

    /// <summary>
    /// The whole trimmed term is matched as one substring against name, file name and description.
    /// A blank term returns the query unchanged.
    /// </summary>
    private static IQueryable<Document> Search(IQueryable<Document> query, string? searchTerm)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
            return query;
        var term = searchTerm.Trim();
        return query.Where(d => d.Name.Contains(term) || d.FileName.Contains(term)
            || (d.Description != null && d.Description.Contains(term)));
    }

    /// <summary>
    /// Id breaks ties between equal CreatedAt values, so the order is the same on every call.
    /// </summary>
    private static IOrderedQueryable<Document> Newest(IQueryable<Document> query) =>
        query.OrderByDescending(d => d.CreatedAt).ThenBy(d => d.Id);

    /// <summary>
    /// A null or unknown key sorts by CreatedAt. Whatever the key and direction, ties then fall to
    /// CreatedAt descending and Id ascending. For example, "Size" ascending orders by FileSize,
    /// then newest first, then Id.
    /// </summary>
    private static IQueryable<Document> Sort(IQueryable<Document> query, string? sortBy, bool descending)
    {
        var sorted = sortBy?.ToLowerInvariant() switch
        {
            "name" => Order(query, d => d.Name, descending),
            "filename" => Order(query, d => d.FileName, descending),
            "filesize" or "size" => Order(query, d => d.FileSize, descending),
            "category" => Order(query, d => d.Category, descending),
            "status" => Order(query, d => d.Status, descending),
            "expirydate" => Order(query, d => d.ExpiryDate, descending),
            "employee" or "employeename" => Order(query, d => d.Employee!.FirstName, descending),
            _ => Order(query, d => d.CreatedAt, descending),
        };
        return sorted.ThenByDescending(d => d.CreatedAt).ThenBy(d => d.Id);
    }

    /// <summary>
    /// Applies the chosen key in the requested direction.
    /// </summary>
    private static IOrderedQueryable<Document> Order<TKey>(IQueryable<Document> query, Expression<Func<Document, TKey>> key, bool descending) =>
        descending ? query.OrderByDescending(key) : query.OrderBy(key);
}
