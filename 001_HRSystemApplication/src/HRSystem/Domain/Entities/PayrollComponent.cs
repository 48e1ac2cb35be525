/*
 * Defines a pay component by name, code and type, with an optional fixed amount, optional formula
 * text, optional minimum and maximum caps, a sort position and flags.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class PayrollComponent : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public ComponentType Type { get; set; }
    public decimal? FixedAmount { get; set; }
    /// <summary>
    /// The formula is stored as text only; this class does not evaluate it.
    /// </summary>
    public string? FormulaExpression { get; set; }
    public decimal? MinCap { get; set; }
    public decimal? MaxCap { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsSystemComponent { get; set; }
}
