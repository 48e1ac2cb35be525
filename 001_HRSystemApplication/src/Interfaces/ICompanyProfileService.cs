/*
 * Company profile service: read and update the profile, run initial setup, read and replace
 * business hours, and check or mark setup completion.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface ICompanyProfileService
{
    Task<Result<CompanyProfileDto>> GetCompanyProfileAsync();
    Task<Result<CompanyProfileDto>> UpdateCompanyProfileAsync(UpdateCompanyProfileDto dto);
    Task<Result<CompanyProfileDto>> SetupCompanyAsync(CompanySetupDto dto);
    Task<Result<List<BusinessHoursDto>>> GetBusinessHoursAsync();
    /// <summary>
    /// All business hours are replaced through one UpdateAllBusinessHoursDto, and a list of
    /// BusinessHoursDto comes back.
    /// </summary>
    Task<Result<List<BusinessHoursDto>>> UpdateBusinessHoursAsync(UpdateAllBusinessHoursDto dto);
    Task<Result<bool>> IsSetupCompletedAsync();
    Task<Result<bool>> CompleteSetupAsync();
}
