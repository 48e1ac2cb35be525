/*
 * Logs warnings as plain messages and errors as exceptions with optional context text.
 */
namespace HRSystem.Client.Services;

public interface IEmployeeProfileLogger
{
    void LogWarning(string message);

    void LogError(Exception exception, string? context = null);
}
