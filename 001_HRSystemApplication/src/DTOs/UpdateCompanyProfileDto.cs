namespace HRSystem.Application.DTOs;

/// <summary>
/// Every field replaces the stored one, so a caller sends back the values it does not edit.
/// </summary>
public record UpdateCompanyProfileDto(
    string Name,
    string? LegalName,
    string? TaxId,
    string? RegistrationNumber,
    string? Industry,
    string? Address,
    string? City,
    string? State,
    string? Country,
    string? PostalCode,
    string? Phone,
    string? Email,
    string? Website,
    string? LogoUrl,
    string? FaviconUrl,
    string Currency,
    string TimeZone,
    string DateFormat,
    int FiscalYearStartMonth,
    string Language,
    string TimeFormat,
    bool IsRTLEnabled,
    string LandingPage,
    string Theme
);
