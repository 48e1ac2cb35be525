/*
 * Exposes employee records under api/employees: every action hands its route, query or body values
 * to the injected IEmployeeService and passes the returned result to the base class's FromResult,
 * so the rules live in the service. Reads carry the Employees View permission, while creating and
 * finalizing carry Create. Edits, department moves, status, picture and termination carry Update,
 * and removal carries Delete, all under the Employees module. The request records after the class
 * are the bodies of the status, termination and profile-picture actions.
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
/// Employees: lists, lookups, pickers, statistics, and their life cycle from creation (within the
/// plan's employee cap) to finalizing, termination and deletion.
/// </summary>
[Route("api/employees")]
[Authorize]
[RequireModule("Employees")]
public class EmployeesController : ApiControllerBase
{
    /// <summary>
    /// The controller's only dependency; every action goes through it and the controller keeps no
    /// other state.
    /// </summary>
    private readonly IEmployeeService _employees;

    public EmployeesController(IEmployeeService employees) => _employees = employees;

    [RequirePermission("Employees", "View")]
    [HttpGet]
    public async Task<ActionResult<PagedResult<EmployeeListDto>>> GetPaged([FromQuery] EmployeeFilterDto filter) =>
        FromResult(await _employees.GetPagedAsync(filter));

    [RequirePermission("Employees", "View")]
    [HttpGet("all")]
    public async Task<ActionResult<List<EmployeeListDto>>> GetAll() => FromResult(await _employees.GetAllAsync());

    [RequirePermission("Employees", "View")]
    [HttpGet("statistics")]
    public async Task<ActionResult<EmployeeStatisticsDto>> GetStatistics() => FromResult(await _employees.GetStatisticsAsync());

    [RequirePermission("Employees", "View")]
    [HttpGet("select")]
    public async Task<ActionResult<List<EmployeeSelectDto>>> GetForSelect() => FromResult(await _employees.GetForSelectAsync());

    [RequirePermission("Employees", "View")]
    [HttpGet("select/by-department/{departmentId:guid}")]
    public async Task<ActionResult<List<EmployeeSelectDto>>> GetForSelectByDepartment(Guid departmentId) =>
        FromResult(await _employees.GetForSelectByDepartmentAsync(departmentId));

    /// <summary>
    /// A missing term query parameter arrives as null and is sent on as an empty string, so GET
    /// api/employees/search with no term calls SearchAsync("").
    /// </summary>
    [RequirePermission("Employees", "View")]
    [HttpGet("search")]
    public async Task<ActionResult<List<EmployeeListDto>>> Search(string? term) => FromResult(await _employees.SearchAsync(term ?? ""));

    /// <summary>
    /// A bare string result would otherwise be written as text/plain; Produces forces the JSON
    /// formatter, so the next code arrives as a quoted JSON string.
    /// </summary>
    [RequirePermission("Employees", "View")]
    [Produces("application/json")]
    [HttpGet("next-code")]
    public async Task<ActionResult<string>> GetNextCode() => FromResult(await _employees.GetNextEmployeeCodeAsync());

    /// <summary>
    /// The code segment has no route constraint, so any text after code/ is passed to the service
    /// as given.
    /// </summary>
    [RequirePermission("Employees", "View")]
    [HttpGet("code/{code}")]
    public async Task<ActionResult<EmployeeDto?>> GetByCode(string code) => FromResult(await _employees.GetByCodeAsync(code));

    /// <summary>
    /// A null email query value is sent on as an empty string, the same way as search.
    /// </summary>
    [RequirePermission("Employees", "View")]
    [HttpGet("by-email")]
    public async Task<ActionResult<EmployeeDto?>> GetByEmail(string? email) => FromResult(await _employees.GetByEmailAsync(email ?? ""));

    [RequirePermission("Employees", "View")]
    [HttpGet("by-department/{departmentId:guid}")]
    public async Task<ActionResult<List<EmployeeListDto>>> GetByDepartment(Guid departmentId) =>
        FromResult(await _employees.GetByDepartmentAsync(departmentId));

    [RequirePermission("Employees", "View")]
    [HttpGet("by-position/{positionId:guid}")]
    public async Task<ActionResult<List<EmployeeListDto>>> GetByPosition(Guid positionId) =>
        FromResult(await _employees.GetByPositionAsync(positionId));

    /// <summary>
    /// The guid constraint stops literal segments such as all, statistics, select, search and
    /// next-code from binding as an id, so those routes and this one do not clash.
    /// </summary>
    [RequirePermission("Employees", "View")]
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<EmployeeDto?>> GetById(Guid id) => FromResult(await _employees.GetByIdAsync(id));

    [RequirePermission("Employees", "View")]
    [HttpGet("{managerId:guid}/direct-reports")]
    public async Task<ActionResult<List<EmployeeListDto>>> GetDirectReports(Guid managerId) =>
        FromResult(await _employees.GetDirectReportsAsync(managerId));

    [RequirePermission("Employees", "View")]
    [HttpGet("{id:guid}/compensation-history")]
    public async Task<ActionResult<List<CompensationChangeDto>>> GetCompensationHistory(Guid id) =>
        FromResult(await _employees.GetCompensationHistoryAsync(id));

    [RequirePermission("Employees", "Create")]
    [HttpPost]
    public async Task<ActionResult<EmployeeDto>> Create(CreateEmployeeDto dto) => FromResult(await _employees.CreateAsync(dto));

    /// <summary>
    /// Finalizing an already created employee carries the Create permission rather than Update.
    /// </summary>
    [RequirePermission("Employees", "Create")]
    [HttpPost("{id:guid}/finalize")]
    public async Task<ActionResult<bool>> Finalize(Guid id, FinalizeEmployeeDto dto) => FromResult(await _employees.FinalizeAsync(id, dto));

    /// <summary>
    /// The with expression copies the body with Id replaced by the route id, so an Id sent in the
    /// body is ignored: PUT api/employees/{A} with Id B in the body updates A.
    /// </summary>
    [RequirePermission("Employees", "Update")]
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<EmployeeDto>> Update(Guid id, UpdateEmployeeDto dto) =>
        FromResult(await _employees.UpdateAsync(dto with { Id = id }));

    /// <summary>
    /// Only DepartmentId is read from the body; the employee id comes from the route.
    /// </summary>
    [RequirePermission("Employees", "Update")]
    [HttpPut("{id:guid}/department")]
    public async Task<ActionResult<bool>> AssignDepartment(Guid id, AssignEmployeeDepartmentDto dto) =>
        FromResult(await _employees.AssignToDepartmentAsync(id, dto.DepartmentId));

    [RequirePermission("Employees", "Update")]
    [HttpPut("{id:guid}/status")]
    public async Task<ActionResult<EmployeeDto>> UpdateStatus(Guid id, EmployeeStatusRequest request) =>
        FromResult(await _employees.UpdateStatusAsync(id, request.Status));

    /// <summary>
    /// A null or missing URL is sent on as an empty string.
    /// </summary>
    [RequirePermission("Employees", "Update")]
    [HttpPut("{id:guid}/profile-picture")]
    public async Task<ActionResult<EmployeeDto>> UpdateProfilePicture(Guid id, ProfilePictureRequest request) =>
        FromResult(await _employees.UpdateProfilePictureAsync(id, request.ProfilePictureUrl ?? ""));

    /// <summary>
    /// TerminationDate is passed as bound, and a null reason becomes an empty string before the
    /// call.
    /// </summary>
    [RequirePermission("Employees", "Update")]
    [HttpPost("{id:guid}/terminate")]
    public async Task<ActionResult<EmployeeDto>> Terminate(Guid id, TerminateEmployeeRequest request) =>
        FromResult(await _employees.TerminateAsync(id, request.TerminationDate, request.Reason ?? ""));

    [RequirePermission("Employees", "Delete")]
    [HttpDelete("{id:guid}")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _employees.DeleteAsync(id));
}

/// <summary>
/// Body for the status change; only Status is read from it.
/// </summary>
public record EmployeeStatusRequest(EmploymentStatus Status);

public record TerminateEmployeeRequest(DateOnly TerminationDate, string? Reason);

public record ProfilePictureRequest(string? ProfilePictureUrl);
