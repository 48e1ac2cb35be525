/*
 * Turns the first-run setup form into backend calls. SubmitSetupAsync builds one company setup
 * payload from the profile, business hours, new departments and new employees, and posts it. It
 * then posts each holiday separately and finally marks setup complete. The private static helpers
 * map form items to server DTOs and default the fields the form does not collect. Failures are
 * returned as a SetupResult with a message instead of being thrown, and an "already completed"
 * ApiException is treated as a profile that already exists.
 */
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Services;

public class CompanySetupService : ICompanySetupService
{
    private readonly IApiClient _apiClient;

    public CompanySetupService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<SetupResult> SubmitSetupAsync(
        string companyName,
        string phone,
        string country,
        IReadOnlyList<BusinessHourDay> businessHours,
        IReadOnlyList<DepartmentItem> departments,
        IReadOnlyList<HolidayItem> holidays)
    {
        try
        {
            // 1. Submit company profile + employees.
            var dto = BuildCompanySetupDto(companyName, phone, country, businessHours, departments);
            // A null response ends the setup here, so neither holidays nor the completion call are
            // sent.
            var response = await _apiClient.PostAsync<CompanyProfileDto>(
                "/api/company/setup", dto);

            if (response == null)
            {
                return new SetupResult(false,
                    "Failed to create company profile. Please try again.");
            }

            // Holidays are posted one by one; a failing holiday does not stop the setup.
            foreach (var holiday in holidays)
            {
                var holidayDto = MapHoliday(holiday);
                try
                {
                    await _apiClient.PostAsync<HolidayDto>("/api/holidays", holidayDto);
                }
                catch
                {
                }
            }

            // 2. Tell the backend setup is done.
            await _apiClient.PostSuccessAsync("/api/company/setup/complete", null);

            // Success is reported even when some holiday posts failed, because those exceptions
            // were swallowed above.
            return new SetupResult(true);
        }
        catch (ApiException ex) when (ex.Message.Contains("already completed", StringComparison.OrdinalIgnoreCase))
        {
            // The server already has a profile. Finish by marking setup done.
            try
            {
                // The filter matches on message text, so it catches the "already completed" error
                // from either the setup post or the first completion call. The completion call is
                // sent again, and if it fails its message is returned unchanged.
                await _apiClient.PostSuccessAsync("/api/company/setup/complete", null);
                return new SetupResult(true);
            }
            catch (Exception completeEx)
            {
                return new SetupResult(false, completeEx.Message);
            }
        }
        catch (ApiException ex)
        {
            // Any other API failure passes the server's message through as it is, while non-API
            // exceptions below get a generic prefix.
            return new SetupResult(false, ex.Message);
        }
        catch (Exception ex)
        {
            return new SetupResult(false, "An unexpected error occurred: " + ex.Message);
        }
    }

    private static CompanySetupDto BuildCompanySetupDto(
        string companyName,
        string phone,
        string country,
        IReadOnlyList<BusinessHourDay> businessHours,
        IReadOnlyList<DepartmentItem> departments)
    {
        // Each day maps on its own, and days that are not open get null start and end times.
        var businessHoursDtos = businessHours.Select(MapBusinessHour).ToList();

        // Only brand-new departments (no Id from the picker) go through the
        // create branch.
        var newDepartments = departments.Where(d => d.Id == null).ToList();
        // SortOrder counts only new departments, so for [Sales(existing), Ops, Legal] Ops gets 1
        // and Legal gets 2.
        var departmentDtos = newDepartments.Select((dept, index) => MapDepartment(dept, index)).ToList();

        // Employees are gathered from every department, existing ones included, so a new person
        // added to an existing department is still sent with that department's name.
        var employeeDtos = CollectNewEmployees(departments);

        // Fields the form lacks are null. Currency, date format and a January fiscal start are
        // fixed, and the time zone is the local machine's id.
        return new CompanySetupDto(
            CompanyName: companyName,
            LegalName: null,
            TaxId: null,
            Industry: null,
            Address: null,
            City: null,
            State: null,
            Country: country,
            PostalCode: null,
            Phone: phone,
            Email: null,
            Website: null,
            Currency: "USD",
            TimeZone: TimeZoneInfo.Local.Id,
            DateFormat: "yyyy-MM-dd",
            FiscalYearStartMonth: 1,
            BusinessHours: businessHoursDtos,
            Departments: departmentDtos,
            Employees: employeeDtos);
    }

    // Only employees without an Id are new; names already collected are skipped.
    private static List<SetupEmployeeDto> CollectNewEmployees(IReadOnlyList<DepartmentItem> departments)
    {
        // The case-insensitive name set sends each person once across all departments. In each
        // department the head is checked before its members, so "ann" as head of Sales and "Ann"
        // as a member of Support yields one head entry for Sales.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var result = new List<SetupEmployeeDto>();

        foreach (var dept in departments)
        {
            if (dept.Head != null && dept.Head.Id == null && seen.Add(dept.Head.Name))
                result.Add(new SetupEmployeeDto(dept.Head.Name, dept.Head.Title, dept.Name, IsHead: true));

            foreach (var member in dept.Members)
            {
                if (member.Id == null && seen.Add(member.Name))
                    result.Add(new SetupEmployeeDto(member.Name, member.Title, dept.Name, IsHead: false));
            }
        }

        return result;
    }

    private static BusinessHoursDto MapBusinessHour(BusinessHourDay day)
    {
        // A day name that does not parse falls back to Monday.
        var dayOfWeek = ParseDayOfWeek(day.DayName);
        var startTime = day.IsOpen ? ParseTime(day.StartTime, day.StartPeriod) : (TimeSpan?)null;
        var endTime = day.IsOpen ? ParseTime(day.EndTime, day.EndPeriod) : (TimeSpan?)null;

        return new BusinessHoursDto(
            Id: Guid.Empty,
            DayOfWeek: dayOfWeek,
            DayName: day.DayName,
            IsWorkingDay: day.IsOpen,
            StartTime: startTime,
            EndTime: endTime,
            BreakStartTime: null,
            BreakEndTime: null,
            TotalWorkingHours: null);
    }

    private static CreateDepartmentDto MapDepartment(DepartmentItem dept, int index)
    {
        // The code is derived from the name alone, with no check against other departments.
        var code = GenerateDepartmentCode(dept.Name);
        return new CreateDepartmentDto(
            Name: dept.Name,
            Code: code,
            Description: string.IsNullOrWhiteSpace(dept.Description) ? null : dept.Description,
            ParentDepartmentId: null,
            ManagerId: null,
            SortOrder: index + 1,
            Color: null);
    }

    /// <summary>
    /// Every holiday is sent as a paid, recurring public holiday, and only the date part of
    /// holiday.Date is kept.
    /// </summary>
    private static CreateHolidayDto MapHoliday(HolidayItem holiday)
    {
        return new CreateHolidayDto(
            Name: holiday.Name,
            Description: null,
            Date: DateOnly.FromDateTime(holiday.Date),
            Type: HolidayType.Public,
            IsPaid: true,
            IsRecurring: true);
    }

    private static TimeSpan? ParseTime(string time, string period)
    {
        if (string.IsNullOrWhiteSpace(time)) return null;

        var formatted = $"{time} {period}";
        // The time and period are joined and parsed with the invariant culture, so "9:30" with
        // "PM" gives 21:30.
        if (DateTime.TryParseExact(formatted, new[] { "h:mm tt", "hh:mm tt", "H:mm tt", "HH:mm tt" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed))
        {
            return parsed.TimeOfDay;
        }

        // This fallback parses the time text alone, so "17:00" still works when the first parse
        // fails. If neither parse works, the result is null even for an open day.
        if (TimeSpan.TryParse(time, out var timeSpan))
        {
            return timeSpan;
        }

        return null;
    }

    private static DayOfWeek ParseDayOfWeek(string dayName)
    {
        if (Enum.TryParse<DayOfWeek>(dayName, ignoreCase: true, out var result))
        {
            return result;
        }
        return DayOfWeek.Monday;
    }

    private static string GenerateDepartmentCode(string name)
    {
        // A blank name gets "DEPT". Multi-word names give the initials of up to four words ("Human
        // Resources" → "HR"). Single words give their first three letters upper-cased ("Finance" →
        // "FIN"), or the whole word if it is shorter ("IT").
        if (string.IsNullOrWhiteSpace(name)) return "DEPT";

        var words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length >= 2)
        {
            return string.Concat(words.Take(4).Select(w => char.ToUpper(w[0])));
        }

        return name.Length < 3 ? name.ToUpper() : name.Substring(0, 3).ToUpper();
    }
}
