/*
 * Review states of a document: pending review, approved or expired.
 */
namespace HRSystem.Domain.Enums;

public enum DocumentStatus
{
    PendingReview = 0,
    Approved = 1,
    Expired = 2,
}
