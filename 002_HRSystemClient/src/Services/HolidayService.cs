/*
 * Requests holiday lists from the API through the shared client, either for a whole year or
 * between two dates, and passes on the client's possibly null result unchanged.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public class HolidayService : IHolidayService
{
    private readonly IApiClient _apiClient;
    private const string BasePath = "api/holidays";

    public HolidayService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public Task<List<HolidayDto>?> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate)
    {
        // Dates are sent as zero-padded year-month-day strings and escaped before going into the
        // query.
        var start = Uri.EscapeDataString(startDate.ToString("yyyy-MM-dd"));
        var end = Uri.EscapeDataString(endDate.ToString("yyyy-MM-dd"));
        return _apiClient.GetAsync<List<HolidayDto>>(
            $"{BasePath}/range?startDate={start}&endDate={end}");
    }

    public Task<List<HolidayDto>?> GetByYearAsync(int year)
    {
        return _apiClient.GetAsync<List<HolidayDto>>($"{BasePath}?year={year}");
    }
}
