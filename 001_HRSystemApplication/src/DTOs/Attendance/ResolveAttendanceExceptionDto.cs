/*
 * Positional record naming an exception by Id with its new status and optional notes.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

public record ResolveAttendanceExceptionDto(
    Guid Id,
    AttendanceExceptionStatus Status,
    string? Notes = null
);
