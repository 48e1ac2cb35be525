/*
 * Categories a document is filed under, each pinned to an explicit number from zero to ten.
 */
namespace HRSystem.Domain.Enums;

public enum DocumentCategory
{
    General = 0,
    Contract = 1,
    Identity = 2,
    Certificate = 3,
    Resume = 4,
    Performance = 5,
    Medical = 6,
    Other = 7,
    Payroll = 8,
    Policy = 9,
    PerformanceReview = 10,
}
