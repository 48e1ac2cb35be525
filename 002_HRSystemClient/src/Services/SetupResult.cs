/*
 * Reports whether a setup step succeeded, with an optional error message.
 */
namespace HRSystem.Client.Services;

public record SetupResult(bool Success, string? ErrorMessage = null);
