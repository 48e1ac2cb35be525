/*
 * Carries per-status document counts together with the listed documents.
 */
namespace HRSystem.Application.DTOs;

public record DocumentComplianceDto(
    int VerifiedCount,
    int PendingCount,
    int ViewedCount,
    int NeedReportsCount,
    List<DocumentListDto> Documents
);
