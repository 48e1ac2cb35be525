/*
 * Handles the company profile, first-run setup and business hours via ICompanyProfileService.
 * Reading the profile and the setup status needs no permission attribute, only the class's
 * [Authorize] and module check. Setup and business-hour changes need Company Update. Setup is
 * split into posting the details to setup and a separate call to setup/complete.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The first-run company wizard, the company profile every signed-in user reads, and business hours.
/// </summary>
[Route("api/company")]
[Authorize]
[RequireModule("Company")]
public class CompanyController : ApiControllerBase
{
    private readonly ICompanyProfileService _company;

    public CompanyController(ICompanyProfileService company) => _company = company;

    [HttpGet]
    public async Task<ActionResult<CompanyProfileDto>> Get() => FromResult(await _company.GetCompanyProfileAsync());

    [HttpGet("setup/status")]
    public async Task<ActionResult<CompanySetupStatusResponse>> SetupStatus()
    {
        // Unwraps the bool so the response is an object with IsSetupCompleted instead of a bare
        // true or false. A failed result keeps its error, error list and code.
        var result = await _company.IsSetupCompletedAsync();
        return result.IsSuccess ? Ok(new CompanySetupStatusResponse(result.Data)) : Failure(result.Error, result.Errors, result.ErrorCode);
    }

    [RequirePermission("Company", "Update")]
    [HttpPost("setup")]
    public async Task<ActionResult<CompanyProfileDto>> Setup(CompanySetupDto dto) => FromResult(await _company.SetupCompanyAsync(dto));

    [RequirePermission("Company", "Update")]
    [HttpPost("setup/complete")]
    public async Task<ActionResult<bool>> CompleteSetup() => FromResult(await _company.CompleteSetupAsync());

    [RequirePermission("Company", "View")]
    [HttpGet("business-hours")]
    public async Task<ActionResult<List<BusinessHoursDto>>> GetBusinessHours() => FromResult(await _company.GetBusinessHoursAsync());

    [RequirePermission("Company", "Update")]
    [HttpPut("business-hours")]
    public async Task<ActionResult<List<BusinessHoursDto>>> UpdateBusinessHours(UpdateAllBusinessHoursDto dto) =>
        FromResult(await _company.UpdateBusinessHoursAsync(dto));
}

public record CompanySetupStatusResponse(bool IsSetupCompleted);
