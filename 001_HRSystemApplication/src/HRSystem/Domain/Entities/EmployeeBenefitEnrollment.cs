/*
 * Links an employee to a benefit plan by id over a date range; a null EndDate leaves the
 * enrollment open-ended.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class EmployeeBenefitEnrollment : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Guid BenefitPlanId { get; set; }
    public DateOnly EnrolledDate { get; set; }
    public DateOnly? EndDate { get; set; }
    public bool IsDeleted { get; set; }
}
