/*
 * Declares document queries on top of the generic repository, returning Document entities by
 * employee, category, company scope, filtered page or search term.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository interface for Document operations
/// </summary>
public interface IDocumentRepository : IRepository<Document>
{
    Task<List<Document>> GetByEmployeeAsync(Guid employeeId);
    Task<List<Document>> GetByCategoryAsync(DocumentCategory category);
    Task<List<Document>> GetCompanyDocumentsAsync();
    Task<PagedResult<Document>> GetPagedAsync(DocumentFilterDto filter);
    /// <summary>
    /// Search returns at most 20 documents unless another limit is passed.
    /// </summary>
    Task<List<Document>> SearchAsync(string searchTerm, int limit = 20);
}
