/*
 * Message for the event drawer; date and event id both default to null.
 */
using System;

namespace HRSystem.Client.ViewModels
{
    public record OpenCreateEventDrawerMessage(DateTime? Date = null, Guid? EventId = null);
}
