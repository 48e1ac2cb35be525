/*
 * Four notification levels; Info is declared first, so it is the default value 0.
 */
namespace HRSystem.Client.Services;

public enum NotificationKind
{
    Info,
    Success,
    Warning,
    Error
}
