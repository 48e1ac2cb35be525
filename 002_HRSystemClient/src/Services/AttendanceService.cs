/*
 * Maps each attendance operation to a route under api/attendance on the API client, formatting
 * dates as yyyy-MM-dd and turning filter objects into query strings with QueryString.Of. It adds
 * no handling of its own: failures surface as the client's exceptions, and an empty response body
 * comes back as null.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;

namespace HRSystem.Client.Services;

/// <summary>
/// Attendance logs, exceptions and summaries (api/attendance).
/// </summary>
public class AttendanceService : IAttendanceService
{
    private const string Base = "api/attendance";
    private readonly IApiClient _apiClient;

    public AttendanceService(IApiClient apiClient) => _apiClient = apiClient;

    /// <summary>
    /// Leaving out the date drops the query, so the server chooses the day.
    /// </summary>
    public Task<AttendanceDashboardDto?> GetDashboardAsync(DateOnly? date = null) =>
        _apiClient.GetAsync<AttendanceDashboardDto?>(date is { } d ? $"{Base}/dashboard?date={d:yyyy-MM-dd}" : $"{Base}/dashboard");

    /// <summary>
    /// Both bounds are sent as given; their order and whether they are inclusive are left to the
    /// server.
    /// </summary>
    public Task<EmployeeAttendanceSummaryDto?> GetEmployeeSummaryAsync(Guid employeeId, DateOnly from, DateOnly to) =>
        _apiClient.GetAsync<EmployeeAttendanceSummaryDto?>($"{Base}/employees/{employeeId}/summary?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}");

    public Task<List<EmployeeAttendanceDayDto>?> GetEmployeeLogsAsync(Guid employeeId, DateOnly from, DateOnly to) =>
        _apiClient.GetAsync<List<EmployeeAttendanceDayDto>?>($"{Base}/employees/{employeeId}/logs?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}");

    /// <summary>
    /// The filter object is flattened into the query, and the "?" is appended whatever that query
    /// turns out to be.
    /// </summary>
    public Task<PagedResult<AttendanceLogListDto>?> GetLogsAsync(AttendanceLogFilterDto filter) =>
        _apiClient.GetAsync<PagedResult<AttendanceLogListDto>?>($"{Base}/logs?{QueryString.Of(filter)}");

    public Task<AttendanceLogDto?> GetLogByIdAsync(Guid id) => _apiClient.GetAsync<AttendanceLogDto?>($"{Base}/logs/{id}");

    public Task<AttendanceLogDto?> CreateLogAsync(CreateAttendanceLogDto dto) => _apiClient.PostAsync<AttendanceLogDto?>($"{Base}/logs", dto);

    public Task<AttendanceLogDto?> UpdateLogAsync(Guid id, UpdateAttendanceLogDto dto) =>
        _apiClient.PutAsync<AttendanceLogDto?>($"{Base}/logs/{id}", dto);

    /// <summary>
    /// With ApiClient this returns true on success; a failure throws instead of returning false.
    /// </summary>
    public Task<bool> DeleteLogAsync(Guid id) => _apiClient.DeleteAsync($"{Base}/logs/{id}");

    public Task<PagedResult<AttendanceExceptionListDto>?> GetExceptionsAsync(AttendanceExceptionFilterDto filter) =>
        _apiClient.GetAsync<PagedResult<AttendanceExceptionListDto>?>($"{Base}/exceptions?{QueryString.Of(filter)}");

    public Task<AttendanceExceptionDto?> GetExceptionByIdAsync(Guid id) =>
        _apiClient.GetAsync<AttendanceExceptionDto?>($"{Base}/exceptions/{id}");

    public Task<AttendanceExceptionDto?> CreateExceptionAsync(CreateAttendanceExceptionDto dto) =>
        _apiClient.PostAsync<AttendanceExceptionDto?>($"{Base}/exceptions", dto);

    /// <summary>
    /// Resolving is a POST to the exception's resolve route, and it returns the updated exception.
    /// </summary>
    public Task<AttendanceExceptionDto?> ResolveExceptionAsync(Guid id, ResolveAttendanceExceptionDto dto) =>
        _apiClient.PostAsync<AttendanceExceptionDto?>($"{Base}/exceptions/{id}/resolve", dto);

    public Task<AttendanceExceptionSummaryDto?> GetExceptionSummaryAsync(DateOnly from, DateOnly to) =>
        _apiClient.GetAsync<AttendanceExceptionSummaryDto?>($"{Base}/exceptions/summary?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}");

    /// <summary>
    /// Asks the server to scan the given day, or its own default day when none is given, and
    /// returns the number the server reports.
    /// </summary>
    public Task<int?> DetectMissingPunchesAsync(DateOnly? date = null) =>
        _apiClient.PostAsync<int?>(date is { } d
            ? $"{Base}/exceptions/detect-missing-punches?date={d:yyyy-MM-dd}"
            : $"{Base}/exceptions/detect-missing-punches");
}
