/*
 * Immutable record carrying one employee Guid; two instances with equal Guids are equal.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;
namespace HRSystem.Client.ViewModels
{
    public record NavigateToEmployeeProfileMessage(Guid EmployeeId);
}
