/*
 * Positional record that carries one contract's data, with the employee's and document's names
 * beside their ids.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Contract;

/// <summary>
/// Positional parameters become init-only properties, and two instances are equal when all their
/// values match.
/// </summary>
public record ContractDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    DateOnly StartDate,
    DateOnly? EndDate,
    EmploymentType EmploymentType,
    ContractStatus Status,
    decimal Salary,
    string SalaryCurrency,
    Guid? DocumentId,
    string? DocumentName,
    string? BenefitsJson,
    string? Notes,
    bool IsCurrent,
    Guid? PreviousContractId,
    DateTime CreatedAt);
