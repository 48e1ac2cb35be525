using System;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// DTO representing a company policy or document.
/// </summary>
public record PolicyDto(
    Guid Id,
    string Title,
    string Content,
    string? Summary,
    string? Category,
    PolicyStatus Status,
    string StatusName,
    string? Version,
    DateOnly? EffectiveDate,
    DateOnly? ExpiryDate,
    bool RequiresAcknowledgment,
    Guid? DocumentId,
    string? DocumentName,
    int SortOrder,
    DateTime CreatedAt,
    string CreatedBy,
    DateTime? UpdatedAt);
