/*
 * The company's identity, contact and display settings. A new object starts with these defaults:
 * USD, UTC, yyyy-MM-dd dates, HH:mm times, English, a light theme, the Dashboard landing page and
 * a fiscal year starting in month 1. All of them can be replaced through UpdateCompanyProfileDto.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class CompanyProfile : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? LegalName { get; set; }
    public string? TaxId { get; set; }
    public string? RegistrationNumber { get; set; }
    public string? Industry { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? Country { get; set; }
    public string? PostalCode { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Website { get; set; }
    public string? LogoUrl { get; set; }
    public string? FaviconUrl { get; set; }
    public string Currency { get; set; } = "USD";
    public string TimeZone { get; set; } = "UTC";
    public string DateFormat { get; set; } = "yyyy-MM-dd";
    public int FiscalYearStartMonth { get; set; } = 1;
    /// <summary>
    /// Starts false. UpdateCompanyProfileDto has no field for it.
    /// </summary>
    public bool IsSetupCompleted { get; set; }
    public string Language { get; set; } = "en";
    public string TimeFormat { get; set; } = "HH:mm";
    public bool IsRTLEnabled { get; set; }
    public string LandingPage { get; set; } = "Dashboard";
    public string Theme { get; set; } = "Light";
}
