/*
 * Areas a performance goal can belong to, numbered zero to seven.
 */
namespace HRSystem.Domain.Enums;

public enum GoalCategory
{
    Technical = 0,
    Leadership = 1,
    Communication = 2,
    Teamwork = 3,
    Innovation = 4,
    Sales = 5,
    SoftSkills = 6,
    Other = 7,
}
