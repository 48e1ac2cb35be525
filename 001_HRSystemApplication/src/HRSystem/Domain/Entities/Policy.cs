/*
 * A policy with summary and content text, a version string starting at 1.0, a status, optional
 * effective and expiry dates, an acknowledgment flag, a sort position and an optional link to a
 * stored Document.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

public class Policy : BaseEntity
{
    public string Title { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string Version { get; set; } = "1.0";
    public PolicyStatus Status { get; set; }
    public DateOnly? EffectiveDate { get; set; }
    public DateOnly? ExpiryDate { get; set; }
    public bool RequiresAcknowledgment { get; set; }
    public int SortOrder { get; set; }
    public Guid? DocumentId { get; set; }
    public Document? Document { get; set; }
    /// <summary>
    /// CreatedBy is a free string, unlike the Guid user ids used on other entities.
    /// </summary>
    public string? CreatedBy { get; set; }
}
