using System;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// DTO representing a company policy or document.
/// </summary>
public record PolicyDto(
    Guid Id,
    string Title,
    string Content,
    string? Summary,
    string? Category,
    PolicyStatus Status,
    string StatusName,
    string? Version,
    DateOnly? EffectiveDate,
    DateOnly? ExpiryDate,
    bool RequiresAcknowledgment,
    Guid? DocumentId,
    string? DocumentName,
    int SortOrder,
    DateTime CreatedAt,
    string CreatedBy,
    DateTime? UpdatedAt);

/// <summary>
/// Policy list item DTO.
/// </summary>
/// <param name="Id">Policy unique identifier.</param>
/// <param name="Title">Policy title.</param>
/// <param name="Summary">Brief description.</param>
/// <param name="Category">Policy category (nullable).</param>
/// <param name="Status">Policy status enum.</param>
/// <param name="StatusName">Policy status display name.</param>
/// <param name="Version">Version like "1.0".</param>
/// <param name="EffectiveDate">When policy takes effect (nullable).</param>
/// <param name="RequiresAcknowledgment">Whether user must acknowledge.</param>
/// <param name="CreatedAt">Creation timestamp.</param>
public record PolicyListDto(
    Guid Id,
    string Title,
    string Summary,
    string? Category,
    PolicyStatus Status,
    string StatusName,
    string Version,
    DateOnly? EffectiveDate,
    bool RequiresAcknowledgment,
    DateTime CreatedAt);

/// <summary>
/// Create policy request DTO.
/// </summary>
/// <param name="Title">Policy title (required, 1-200 chars).</param>
/// <param name="Content">Full policy content (required).</param>
/// <param name="Summary">Brief description (required, 1-500 chars).</param>
/// <param name="Category">Policy category (optional, max 50 chars).</param>
/// <param name="Status">Initial policy status.</param>
/// <param name="Version">Version string (required, e.g., "1.0").</param>
/// <param name="EffectiveDate">When policy takes effect (optional).</param>
/// <param name="ExpiryDate">When policy expires (optional).</param>
/// <param name="RequiresAcknowledgment">Whether user must acknowledge.</param>
/// <param name="DocumentId">Optional: Attached PolicyDocument.</param>
/// <param name="SortOrder">Display order within category.</param>
public record CreatePolicyDto(
    string Title,
    string Content,
    string Summary,
    string? Category,
    PolicyStatus Status,
    string Version,
    DateOnly? EffectiveDate,
    DateOnly? ExpiryDate,
    bool RequiresAcknowledgment,
    Guid? DocumentId,
    int SortOrder);

/// <summary>
/// Update policy request DTO.
/// </summary>
public record UpdatePolicyDto(
    Guid Id,
    string Title,
    string Content,
    string Summary,
    string? Category,
    PolicyStatus Status,
    string Version,
    DateOnly? EffectiveDate,
    DateOnly? ExpiryDate,
    bool RequiresAcknowledgment,
    Guid? DocumentId,
    int SortOrder);
