/*
 * Upcoming event summary with its time span, location and type name as text.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

public record MobileUpcomingEventDto(Guid Id, string Title, DateTime StartDate, DateTime EndDate, string Location, string TypeName);
