/*
 * Bundles a company's profile, currency, time zone, date format and fiscal start month with its
 * initial business hours, departments and employees.
 */
namespace HRSystem.Application.DTOs;

public record CompanySetupDto(
    string CompanyName,
    string? LegalName,
    string? TaxId,
    string? Industry,
    string? Address,
    string? City,
    string? State,
    string? Country,
    string? PostalCode,
    string? Phone,
    string? Email,
    string? Website,
    string Currency,
    string TimeZone,
    string DateFormat,
    int FiscalYearStartMonth,
    List<BusinessHoursDto> BusinessHours,
    List<CreateDepartmentDto> Departments,
    List<SetupEmployeeDto> Employees);

/// <summary>
/// Points to its department by name, not by id.
/// </summary>
public record SetupEmployeeDto(
    string FullName,
    string Title,
    string DepartmentName,
    bool IsHead);
