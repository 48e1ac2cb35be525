/*
 * Holds two types. One is a logger that writes employee-profile warnings and errors to the debug
 * output. The other is a service that maps employee, department, position and role operations onto
 * API routes through the injected IApiClient. Most service methods drop their arguments into a
 * route or request body and return the deserialized response. A few do client-side work: they
 * filter and project positions, skip the request for too-short search terms, turn a filter object
 * into a query string, or reduce a create or finalize response to a simpler result.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

/// <summary>
/// Debug logger implementation for employee profile errors
/// </summary>
public sealed class EmployeeProfileDebugLogger : IEmployeeProfileLogger
{
    /// <summary>
    /// Debug.WriteLine is compiled only into builds that define DEBUG, so in other builds this
    /// logger writes nothing.
    /// </summary>
    public void LogWarning(string message)
    {
        Debug.WriteLine($"[EmployeeProfile] WARNING: {message}");
    }

    /// <summary>
    /// The context line is written first and only when context is non-empty; the exception's full
    /// ToString, stack trace included, follows on its own line.
    /// </summary>
    public void LogError(Exception exception, string? context = null)
    {
        if (!string.IsNullOrEmpty(context))
        {
            Debug.WriteLine($"[EmployeeProfile] ERROR ({context})");
        }
        Debug.WriteLine($"[EmployeeProfile] {exception}");
    }
}

public class EmployeeService : IEmployeeService
{
    private readonly IApiClient _apiClient;

    public EmployeeService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<PagedResult<EmployeeListDto>> GetEmployeesAsync(EmployeeFilterDto filter)
    {
        // The filter is turned into a query string by BuildEmployeeFilterQuery and appended after
        // "api/employees?".
        var queryString = BuildEmployeeFilterQuery(filter);
        return await _apiClient.GetAsync<PagedResult<EmployeeListDto>>($"api/employees?{queryString}");
    }

    public async Task<EmployeeDto?> GetEmployeeByIdAsync(Guid id)
    {
        return await _apiClient.GetAsync<EmployeeDto>($"api/employees/{id}");
    }

    public async Task<EmployeeStatisticsDto?> GetStatisticsAsync()
    {
        return await _apiClient.GetAsync<EmployeeStatisticsDto>("api/employees/statistics");
    }

    public async Task<List<EmployeeSelectDto>> GetEmployeesForSelectAsync()
    {
        return await _apiClient.GetAsync<List<EmployeeSelectDto>>("api/employees/select");
    }

    public async Task<List<EmployeeSelectDto>?> GetEmployeesForSelectByDepartmentAsync(Guid departmentId)
    {
        return await _apiClient.GetAsync<List<EmployeeSelectDto>>($"api/employees/select/by-department/{departmentId}");
    }

    public async Task<List<DepartmentSelectDto>?> GetDepartmentsForSelectAsync()
    {
        return await _apiClient.GetAsync<List<DepartmentSelectDto>>("api/departments/select");
    }

    public async Task<List<DepartmentDto>?> GetAllDepartmentsAsync()
    {
        return await _apiClient.GetAsync<List<DepartmentDto>>("api/departments");
    }

    public async Task<List<PositionSelectDto>?> GetPositionsForSelectAsync()
    {
        return await _apiClient.GetAsync<List<PositionSelectDto>>("api/positions/select");
    }

    public async Task<List<PositionSelectDto>?> GetPositionsByDepartmentAsync(Guid departmentId)
    {
        // This route returns full PositionDto items; inactive ones are dropped and the rest
        // reduced to the select shape, while a null response stays null through ?. instead of
        // becoming an empty list.
        var positions = await _apiClient.GetAsync<List<PositionDto>>($"api/positions/by-department/{departmentId}");
        return positions?
            .Where(p => p.IsActive)
            .Select(p => new PositionSelectDto(p.Id, p.Title, p.Code, p.DepartmentName))
            .ToList();
    }

    public async Task<List<RoleDto>?> GetRolesAsync()
    {
        return await _apiClient.GetAsync<List<RoleDto>>("api/roles");
    }

    public async Task<EmployeeDto?> CreateEmployeeAsync(CreateEmployeeDto dto)
    {
        return await _apiClient.PostAsync<EmployeeDto>("api/employees", dto);
    }

    public async Task<EmployeeDto?> UpdateEmployeeAsync(Guid id, UpdateEmployeeDto dto)
    {
        return await _apiClient.PutAsync<EmployeeDto>($"api/employees/{id}", dto);
    }

    public async Task AssignEmployeeToDepartmentAsync(Guid employeeId, Guid? departmentId)
    {
        // A null departmentId is passed through unchanged in the body; the response is requested
        // as object and discarded.
        await _apiClient.PutAsync<object>($"api/employees/{employeeId}/department", new AssignEmployeeDepartmentDto(departmentId));
    }

    public async Task<bool> DeleteEmployeeAsync(Guid id)
    {
        return await _apiClient.DeleteAsync($"api/employees/{id}");
    }

    public async Task<EmployeeDto?> UpdateEmployeeStatusAsync(Guid id, EmploymentStatus status)
    {
        // Status travels in an anonymous body object rather than a named DTO.
        return await _apiClient.PutAsync<EmployeeDto>($"api/employees/{id}/status", new { Status = status });
    }

    public async Task<EmployeeDto?> TerminateEmployeeAsync(Guid id, DateOnly terminationDate, string? reason)
    {
        // Termination is a POST carrying the date and an optional reason.
        return await _apiClient.PostAsync<EmployeeDto>($"api/employees/{id}/terminate",
            new { TerminationDate = terminationDate, Reason = reason });
    }

    public async Task<List<EmployeeListDto>?> GetDirectReportsAsync(Guid managerId)
    {
        return await _apiClient.GetAsync<List<EmployeeListDto>>($"api/employees/{managerId}/direct-reports");
    }

    public async Task<bool> FinalizeEmployeeAsync(Guid employeeId, FinalizeEmployeeDto dto)
    {
        // Success is judged only by the response being non-null; its content is ignored.
        var result = await _apiClient.PostAsync<object>($"api/employees/{employeeId}/finalize", dto);
        return result != null;
    }

    /// <summary>
    /// Creates a new position. Only title is required; other fields are optional.
    /// </summary>
    public async Task<PositionSelectDto?> CreatePositionAsync(string title, Guid? departmentId = null)
    {
        // Arguments are positional, so their order must match CreatePositionDto's constructor;
        // only title and departmentId are filled in.
        var dto = new CreatePositionDto(
            title,
            null,   // Code
            null,   // Description
            departmentId,
            null,   // MinBaseSalary
            null,   // MaxBaseSalary
            null,   // Responsibilities
            null,   // Qualifications
            null);  // RequiredExperienceYears

        var result = await _apiClient.PostAsync<PositionDto>("api/positions", dto);
        // The created PositionDto is reduced to select form, and a null response gives null.
        return result is null
            ? null
            : new PositionSelectDto(result.Id, result.Title, result.Code, result.DepartmentName);
    }

    public Task<List<EmployeeListDto>?> SearchEmployeesAsync(string term)
    {
        // Terms shorter than two characters after trimming return a completed null task without a
        // request; for example " a " trims to "a" and yields null, while longer terms are trimmed
        // and escaped into the query.
        if (string.IsNullOrWhiteSpace(term) || term.Trim().Length < 2)
        {
            return Task.FromResult<List<EmployeeListDto>?>(null);
        }
        return _apiClient.GetAsync<List<EmployeeListDto>>($"api/employees/search?term={Uri.EscapeDataString(term.Trim())}");
    }

    public Task<List<CompensationChangeDto>?> GetCompensationHistoryAsync(Guid employeeId)
    {
        // The IApiClient task is returned directly rather than awaited.
        return _apiClient.GetAsync<List<CompensationChangeDto>>($"api/employees/{employeeId}/compensation-history");
    }

    public async Task<string?> GetNextEmployeeCodeAsync()
    {
        // The next code is deserialized as a plain string.
        return await _apiClient.GetAsync<string>("api/employees/next-code");
    }

    private static string BuildEmployeeFilterQuery(EmployeeFilterDto filter)
    {
        // Optional filters are added only when set, then paging and sorting are always appended,
        // and everything is joined with '&'.
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
        {
            parts.Add($"SearchTerm={Uri.EscapeDataString(filter.SearchTerm)}");
        }

        if (filter.DepartmentId.HasValue)
        {
            // Guids interpolate in their default hyphenated form, while the enums below go out as
            // numbers.
            parts.Add($"DepartmentId={filter.DepartmentId}");
        }

        if (filter.PositionId.HasValue)
        {
            parts.Add($"PositionId={filter.PositionId}");
        }

        if (filter.EmploymentStatus.HasValue)
        {
            parts.Add($"EmploymentStatus={(int)filter.EmploymentStatus.Value}");
        }

        if (filter.EmploymentType.HasValue)
        {
            parts.Add($"EmploymentType={(int)filter.EmploymentType.Value}");
        }

        if (filter.HireDateFrom.HasValue)
        {
            // Hire dates are formatted as yyyy-MM-dd.
            parts.Add($"HireDateFrom={filter.HireDateFrom.Value:yyyy-MM-dd}");
        }

        if (filter.HireDateTo.HasValue)
        {
            parts.Add($"HireDateTo={filter.HireDateTo.Value:yyyy-MM-dd}");
        }

        if (filter.IsActive.HasValue)
        {
            // Booleans interpolate as "True" or "False".
            parts.Add($"IsActive={filter.IsActive.Value}");
        }

        // Example: SearchTerm "ann", Page 1, PageSize 20, SortBy "Name", SortDescending false
        // gives "SearchTerm=ann&Page=1&PageSize=20&SortBy=Name&SortDescending=False".
        parts.Add($"Page={filter.Page}");
        parts.Add($"PageSize={filter.PageSize}");
        // SortBy must be non-null, because Uri.EscapeDataString throws ArgumentNullException on
        // null.
        parts.Add($"SortBy={Uri.EscapeDataString(filter.SortBy)}");
        parts.Add($"SortDescending={filter.SortDescending}");
        return string.Join("&", parts);
    }
}
