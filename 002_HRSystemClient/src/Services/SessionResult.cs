/*
 * Reports whether a session operation succeeded, with an optional error message.
 */
namespace HRSystem.Client.Services;

public record SessionResult(bool Success, string? ErrorMessage = null);
