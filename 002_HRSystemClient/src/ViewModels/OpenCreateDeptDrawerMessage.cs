/*
 * Message for the department drawer; arguments default to a null id and IsViewOnly false.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;
namespace HRSystem.Client.ViewModels
{
    public record OpenCreateDeptDrawerMessage(Guid? DepartmentId = null, bool IsViewOnly = false);
}
