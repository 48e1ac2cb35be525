/*
 * Input record for creating a contract; unlike ContractDto, it has no id, status, names, IsCurrent
 * or timestamp.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Contract;

public record CreateContractDto(
    Guid EmployeeId,
    DateOnly StartDate,
    DateOnly? EndDate,
    EmploymentType EmploymentType,
    decimal Salary,
    string SalaryCurrency,
    Guid? DocumentId,
    string? BenefitsJson,
    string? Notes);
