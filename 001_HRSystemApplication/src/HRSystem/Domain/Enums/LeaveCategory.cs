/*
 * Leave categories such as annual, sick and unpaid, numbered explicitly.
 */
namespace HRSystem.Domain.Enums;

public enum LeaveCategory
{
    Annual = 0,
    Sick = 1,
    Casual = 2,
    Personal = 3,
    Maternity = 4,
    Unpaid = 5,
}
