/*
 * Holds one leave ledger row. Its stored amounts feed the computed Remaining figure.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

/// <summary>
/// Per-employee, per-category, per-year leave ledger.
/// </summary>
public class EmployeeLeaveBalance : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public LeaveCategory Category { get; set; }
    public int Year { get; set; }
    public decimal Entitled { get; set; }
    public decimal Used { get; set; }
    public decimal Pending { get; set; }
    public decimal CarriedOver { get; set; }

    /// <summary>
    /// Remaining is worked out on every read and is never stored. It has no floor, so it goes
    /// negative when Used plus Pending exceeds the allowance. Example: 20 entitled + 3 carried over
    /// − 8 used − 2 pending = 13.
    /// </summary>
    public decimal Remaining => Entitled + CarriedOver - Used - Pending;
}
