using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Structured filter for querying audit logs.
/// </summary>
public record AuditLogQueryRequest(
    string? SearchText = null,
    string? Module = null,
    string? DateRange = null,
    Guid? UserId = null,
    int Page = 1,
    int PageSize = 20);
