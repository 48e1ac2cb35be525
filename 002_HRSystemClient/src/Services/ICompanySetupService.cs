/*
 * Submits the whole initial company setup in one call: name, optional phone, country, business
 * hours, departments and holidays.
 */
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Services;

public interface ICompanySetupService
{
    Task<SetupResult> SubmitSetupAsync(
        string companyName,
        string? phone,
        string country,
        IReadOnlyList<BusinessHourDay> businessHours,
        IReadOnlyList<DepartmentItem> departments,
        IReadOnlyList<HolidayItem> holidays);
}
