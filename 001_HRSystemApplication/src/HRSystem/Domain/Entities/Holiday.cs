/*
 * Describes a named holiday on one date, classed by type and paid by default.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class Holiday : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateOnly Date { get; set; }
    /// <summary>
    /// Year is a separate field and is not derived from Date, so both need setting.
    /// </summary>
    public int Year { get; set; }
    public HolidayType Type { get; set; }
    public bool IsPaid { get; set; } = true;
    public bool IsRecurring { get; set; }
}
