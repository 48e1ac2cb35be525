/*
 * Maps event reads and edits onto routes under the fixed BasePath and sends them through the
 * injected IApiClient, with no other state. Date-range reads encode both bounds in round-trip
 * format, and delete turns any exception into false.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// Calls the company Events API through <see cref="IApiClient"/>.
/// </summary>
public class EventService : IEventService
{
    private IApiClient _apiClient;
    private const string BasePath = "api/Events";

    public EventService(IApiClient apiClient)
    {
        this._apiClient = apiClient;
    }

    public Task<List<EventListDto>?> GetUpcomingAsync(int count = 10)
    {
        return this._apiClient.GetAsync<List<EventListDto>>($"{BasePath}/upcoming?count={count}");
    }

    public Task<List<EventListDto>?> GetByDateRangeAsync(
        DateTime startDate,
        DateTime endDate,
        Guid? departmentId = null)
    {
        // Both bounds are always sent in "O" format and escaped because it contains colons; the
        // department filter is appended only when given.
        string start = Uri.EscapeDataString(startDate.ToString("O"));
        string end = Uri.EscapeDataString(endDate.ToString("O"));
        string requestPath = $"{BasePath}/range?startDate={start}&endDate={end}";
        if (departmentId.HasValue)
        {
            requestPath += $"&departmentId={departmentId.Value}";
        }

        return this._apiClient.GetAsync<List<EventListDto>>(requestPath);
    }

    public Task<EventDto?> GetByIdAsync(Guid eventId)
    {
        return this._apiClient.GetAsync<EventDto>($"{BasePath}/{eventId}");
    }

    public Task CreateAsync(CreateEventDto dto)
    {
        // Creation returns no event; callers only get the task from PostSuccessAsync.
        return this._apiClient.PostSuccessAsync(BasePath, dto);
    }

    public Task UpdateAsync(UpdateEventDto dto)
    {
        // The route id comes from dto.Id, and the response, requested as object, is dropped.
        return this._apiClient.PutAsync<object>($"{BasePath}/{dto.Id}", dto);
    }

    public async Task<bool> DeleteAsync(Guid eventId)
    {
        try
        {
            // Any exception is swallowed and reported as false.
            return await this._apiClient.DeleteAsync($"{BasePath}/{eventId}");
        }
        catch
        {
            return false;
        }
    }
}
