/*
 * Lifecycle of a policy: draft, active or archived, numbered explicitly.
 */
namespace HRSystem.Domain.Enums;

public enum PolicyStatus
{
    Draft = 0,
    Active = 1,
    Archived = 2,
}
