/*
 * Assigns an employee to a work shift from EffectiveFrom onward, open-ended when EffectiveTo is
 * null. The assignment carries its own WorkingDaysMask beside the shift's.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class ShiftAssignment : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public Guid WorkShiftId { get; set; }
    public WorkShift? WorkShift { get; set; }
    public DateOnly EffectiveFrom { get; set; }
    public DateOnly? EffectiveTo { get; set; }
    public int WorkingDaysMask { get; set; }
}
