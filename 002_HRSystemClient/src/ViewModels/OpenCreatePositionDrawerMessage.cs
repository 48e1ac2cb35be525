/*
 * Message for the position drawer; id defaults to null, IsViewOnly to false.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;
namespace HRSystem.Client.ViewModels
{
    public record OpenCreatePositionDrawerMessage(Guid? PositionId = null, bool IsViewOnly = false);
}
