/*
 * An asset with an optional serial number, cost and purchase date. Its status is free text, and
 * deletion is a flag.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class Asset : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? SerialNumber { get; set; }
    public decimal? PurchaseCost { get; set; }
    public DateOnly? PurchaseDate { get; set; }
    public string Status { get; set; } = string.Empty;
    public bool IsDeleted { get; set; }
}
