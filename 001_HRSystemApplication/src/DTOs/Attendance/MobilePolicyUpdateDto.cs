/*
 * Immutable record describing a policy change: title, summary, category and update time.
 */
namespace HRSystem.Application.DTOs.Attendance;

public record MobilePolicyUpdateDto(Guid Id, string Title, string Summary, string Category, DateTime UpdatedAt);
