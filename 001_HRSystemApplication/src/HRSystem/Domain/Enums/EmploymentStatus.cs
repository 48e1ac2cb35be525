/*
 * Employment states of a person; OnProbation is an alias sharing Probation's number.
 */
namespace HRSystem.Domain.Enums;

public enum EmploymentStatus
{
    Active = 0,
    Probation = 1,
    OnProbation = Probation,
    OnLeave = 2,
    Suspended = 3,
    Resigned = 4,
    Terminated = 5,
    UserOnly = 6,
    ApplicationSubmitted = 7,
}
