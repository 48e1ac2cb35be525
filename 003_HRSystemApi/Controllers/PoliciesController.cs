/*
 * Routes policy requests to IPolicyService behind the Policies module check, with View for the
 * reads and Create, Update or Delete for the writes. Reads come as a paged filter, an active list,
 * a list by status, a search or a single policy. Route and body values are forwarded, and results
 * return through FromResult.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Company policies: paged list, active ones, by status, search, create, update, delete.
/// </summary>
[Route("api/policies")]
[Authorize]
[RequireModule("Policies")]
public class PoliciesController : ApiControllerBase
{
    private readonly IPolicyService _policies;

    public PoliciesController(IPolicyService policies) => _policies = policies;

    /// <summary>
    /// Paging and filters bind from the query string.
    /// </summary>
    [HttpGet]
    [RequirePermission("Policies", "View")]
    public async Task<ActionResult<PagedResult<PolicyListDto>>> GetPaged([FromQuery] PolicyFilterDto filter) =>
        FromResult(await _policies.GetPagedAsync(filter));

    [HttpGet("active")]
    [RequirePermission("Policies", "View")]
    public async Task<ActionResult<List<PolicyListDto>>> GetActive() => FromResult(await _policies.GetActiveAsync());

    /// <summary>
    /// The status path segment is converted to the PolicyStatus enum by model binding before the
    /// service is called.
    /// </summary>
    [HttpGet("by-status/{status}")]
    [RequirePermission("Policies", "View")]
    public async Task<ActionResult<List<PolicyListDto>>> GetByStatus(PolicyStatus status) =>
        FromResult(await _policies.GetByStatusAsync(status));

    /// <summary>
    /// A missing searchTerm becomes an empty string, so the service never receives null here.
    /// </summary>
    [HttpGet("search")]
    [RequirePermission("Policies", "View")]
    public async Task<ActionResult<List<PolicyListDto>>> Search([FromQuery] string? searchTerm) =>
        FromResult(await _policies.SearchAsync(searchTerm ?? string.Empty));

    [HttpGet("{id:guid}")]
    [RequirePermission("Policies", "View")]
    public async Task<ActionResult<PolicyDto>> GetById(Guid id) => FromResult(await _policies.GetByIdAsync(id));

    [HttpPost]
    [RequirePermission("Policies", "Create")]
    public async Task<ActionResult<PolicyDto>> Create(CreatePolicyDto dto) => FromResult(await _policies.CreateAsync(dto));

    /// <summary>
    /// The with-expression copies the body with Id set from the route, so a conflicting body Id is
    /// replaced.
    /// </summary>
    [HttpPut("{id:guid}")]
    [RequirePermission("Policies", "Update")]
    public async Task<ActionResult<PolicyDto>> Update(Guid id, UpdatePolicyDto dto) =>
        FromResult(await _policies.UpdateAsync(dto with { Id = id }));

    [HttpDelete("{id:guid}")]
    [RequirePermission("Policies", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _policies.DeleteAsync(id));
}
