/*
 * Defines how much leave of one category is granted each year, along with accrual, carry-over and
 * tenure settings. SortOrder sets the listing position, and new policies start active.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class LeavePolicy : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public LeaveCategory Category { get; set; }
    public EntitlementType EntitlementType { get; set; }
    public decimal AnnualEntitlement { get; set; }
    public int? AccrualFrequencyMonths { get; set; }
    public decimal? MaxCarryOver { get; set; }
    public int? MinTenureMonths { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
}
