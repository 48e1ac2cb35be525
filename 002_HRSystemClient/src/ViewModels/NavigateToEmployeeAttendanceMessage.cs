/*
 * Immutable message carrying one employee Guid, compared by value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;

namespace HRSystem.Client.ViewModels
{
    public record NavigateToEmployeeAttendanceMessage(Guid EmployeeId);
}
