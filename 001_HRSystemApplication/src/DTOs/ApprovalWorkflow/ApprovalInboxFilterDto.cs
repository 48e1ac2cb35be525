/*
 * Approval inbox query, page 1 of size 20 by default, with status and entity type unfiltered when
 * null.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.ApprovalWorkflow;

public record ApprovalInboxFilterDto(int Page = 1, int PageSize = 20, ApprovalStatus? Status = null, ApprovalEntityType? EntityType = null);
