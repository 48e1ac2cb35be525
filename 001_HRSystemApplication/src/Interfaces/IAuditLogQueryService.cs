/*
 * Paged audit log query driven by an AuditLogQueryRequest, returning AuditLogDto pages inside a
 * Result.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IAuditLogQueryService
{
    Task<Result<PagedResult<AuditLogDto>>> GetAsync(AuditLogQueryRequest request);
}
