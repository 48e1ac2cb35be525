/*
 * Record holding the fields for a contract update; EndDate, DocumentId, BenefitsJson and Notes may
 * be null.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Contract;

public record UpdateContractDto(
    Guid Id,
    DateOnly StartDate,
    DateOnly? EndDate,
    EmploymentType EmploymentType,
    ContractStatus Status,
    decimal Salary,
    string SalaryCurrency,
    Guid? DocumentId,
    string? BenefitsJson,
    string? Notes,
    bool IsCurrent
);
