/*
 * Immutable message carrying a settings tab index, compared by value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace HRSystem.Client.ViewModels
{
    public record NavigateToSettingsTabMessage(int TabIndex);
}
