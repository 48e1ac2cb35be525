/*
 * Nine notification action types; ViewProfile, declared first, is the default value 0.
 */
namespace HRSystem.Client.ViewModels.Pages;

public enum NotifActionType
{
    ViewProfile,
    Dismiss,
    Approve,
    Reject,
    ReviewPayroll,
    ReadReleaseNotes,
    MarkAsRead,
    Hide,
    Show
}
