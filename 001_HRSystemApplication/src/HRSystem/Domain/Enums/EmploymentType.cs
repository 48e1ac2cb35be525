/*
 * Kinds of employment; Freelance is an alias carrying Freelancer's number.
 */
namespace HRSystem.Domain.Enums;

public enum EmploymentType
{
    FullTime = 0,
    PartTime = 1,
    Contract = 2,
    Internship = 3,
    Freelancer = 4,
    Freelance = Freelancer,
    Permanent = 5,
    Remote = 6,
}
