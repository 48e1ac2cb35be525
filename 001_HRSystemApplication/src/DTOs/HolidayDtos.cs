/*
 * Immutable records for holidays: one read shape that adds Id, Year, TypeName and CreatedAt, and
 * two input shapes that leave those fields out.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

public record HolidayDto(
    Guid Id,
    string Name,
    string? Description,
    DateOnly Date,
    int Year,
    HolidayType Type,
    string TypeName,
    bool IsRecurring,
    bool IsPaid,
    DateTime CreatedAt
);

public record CreateHolidayDto(
    string Name,
    string? Description,
    DateOnly Date,
    HolidayType Type,
    bool IsRecurring,
    bool IsPaid
);

/// <summary>
/// Same fields as the create record, plus the Id of the holiday to change.
/// </summary>
public record UpdateHolidayDto(
    Guid Id,
    string Name,
    string? Description,
    DateOnly Date,
    HolidayType Type,
    bool IsRecurring,
    bool IsPaid
);
