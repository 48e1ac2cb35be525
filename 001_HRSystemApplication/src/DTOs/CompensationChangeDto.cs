/*
 * Records one salary change for an employee, with optional old and new amounts; ContractId
 * defaults to null.
 */
namespace HRSystem.Application.DTOs;

public record CompensationChangeDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    decimal? OldSalary,
    decimal? NewSalary,
    string SalaryCurrency,
    DateOnly EffectiveDate,
    string? Reason,
    string? ApprovedByName,
    string? Notes,
    DateTime CreatedAt,
    Guid? ContractId = null);
