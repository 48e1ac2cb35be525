using CommunityToolkit.Mvvm.Messaging.Messages;

namespace HRSystem.Client.ViewModels
{
    // Define the message type
    public record NotificationsChangedMessage;
}
