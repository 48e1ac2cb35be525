/*
 * Exposes department reads and upkeep through IDepartmentService, each action gated by a
 * Departments permission and answered via FromResult. Reads cover a flat list, a picker list, a
 * tree, lookup by code or id, and a department's child departments and employees. Membership is
 * replaced by a PUT carrying a list of employee ids. Update copies the route id into the body with
 * a with-expression.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Departments: lists, tree, pickers, members and their upkeep.
/// </summary>
[Route("api/departments")]
[Authorize]
[RequireModule("Departments")]
public class DepartmentsController : ApiControllerBase
{
    private readonly IDepartmentService _departments;

    public DepartmentsController(IDepartmentService departments) => _departments = departments;

    [RequirePermission("Departments", "View")]
    [HttpGet]
    public async Task<ActionResult<List<DepartmentDto>>> GetAll() => FromResult(await _departments.GetAllAsync());

    [RequirePermission("Departments", "View")]
    [HttpGet("select")]
    public async Task<ActionResult<List<DepartmentSelectDto>>> GetForSelect() => FromResult(await _departments.GetForSelectAsync());

    [RequirePermission("Departments", "View")]
    [HttpGet("hierarchy")]
    public async Task<ActionResult<List<DepartmentTreeDto>>> GetHierarchy() => FromResult(await _departments.GetHierarchyAsync());

    /// <summary>
    /// The code segment has no constraint, but the literal "code/" prefix keeps it apart from the
    /// guid routes.
    /// </summary>
    [RequirePermission("Departments", "View")]
    [HttpGet("code/{code}")]
    public async Task<ActionResult<DepartmentDto?>> GetByCode(string code) => FromResult(await _departments.GetByCodeAsync(code));

    [RequirePermission("Departments", "View")]
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<DepartmentDto?>> GetById(Guid id) => FromResult(await _departments.GetByIdAsync(id));

    [RequirePermission("Departments", "View")]
    [HttpGet("{id:guid}/children")]
    public async Task<ActionResult<List<DepartmentDto>>> GetChildren(Guid id) => FromResult(await _departments.GetChildrenAsync(id));

    [RequirePermission("Departments", "View")]
    [HttpGet("{id:guid}/employees")]
    public async Task<ActionResult<List<EmployeeListDto>>> GetEmployees(Guid id) => FromResult(await _departments.GetEmployeesAsync(id));

    /// <summary>
    /// A body with null EmployeeIds becomes an empty collection via ?? [], so the service always
    /// gets a list; a body of {} sends zero ids.
    /// </summary>
    [RequirePermission("Departments", "Update")]
    [HttpPut("{id:guid}/members")]
    public async Task<ActionResult<List<EmployeeListDto>>> SyncMembers(Guid id, SyncDepartmentMembersDto dto) =>
        FromResult(await _departments.SyncMembersAsync(id, dto.EmployeeIds ?? []));

    [RequirePermission("Departments", "Create")]
    [HttpPost]
    public async Task<ActionResult<DepartmentDto>> Create(CreateDepartmentDto dto) => FromResult(await _departments.CreateAsync(dto));

    /// <summary>
    /// The route id wins over any Id in the body.
    /// </summary>
    [RequirePermission("Departments", "Update")]
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<DepartmentDto>> Update(Guid id, UpdateDepartmentDto dto) =>
        FromResult(await _departments.UpdateAsync(dto with { Id = id }));

    [RequirePermission("Departments", "Delete")]
    [HttpDelete("{id:guid}")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _departments.DeleteAsync(id));
}
