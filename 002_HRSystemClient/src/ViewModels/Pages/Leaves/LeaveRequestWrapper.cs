using System;
using CommunityToolkit.Mvvm.ComponentModel;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

/// <summary>
/// Wraps a leave request record for list display. Extends the immutable record with mutable
/// UI state (<see cref="IsSelected"/>, <see cref="Status"/>).
/// All identity/display properties delegate to <see cref="Record"/>.
/// </summary>
public partial class LeaveRequestWrapper : ObservableObject
{
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Setting Status must also raise IsPending, IsApproved, IsRejected and WorkflowStatus, since
    /// they are computed from it and raise no change events of their own.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(IsPending),
        nameof(IsApproved),
        nameof(IsRejected),
        nameof(WorkflowStatus))]
    private string _status;

    /// <summary>Rich detail record — source of truth for all displayed values.</summary>
    public LeaveRequestRecord Record { get; }

    /// <summary>Raw Guid of the employee this request belongs to.</summary>
    public System.Guid EmployeeEntityId { get; private set; }

    // ── Workflow status helpers ────────────────────────────────────────────

    /// <summary>
    /// Parses the display string (<c>"Pending"</c>, <c>"Approved"</c>, <c>"Rejected"</c>)
    /// into the domain enum. Falls back to <see cref="LeaveRequestStatus.Pending"/> on any
    /// unrecognised value.
    /// </summary>
    public LeaveRequestStatus WorkflowStatus => MapStatus(_status);

    /// <summary>True when the request is awaiting HR review.</summary>
    public bool IsPending => WorkflowStatus == LeaveRequestStatus.Pending;
    /// <summary>True when the request has been approved.</summary>
    public bool IsApproved => WorkflowStatus == LeaveRequestStatus.Approved;
    /// <summary>True when the request has been rejected.</summary>
    public bool IsRejected => WorkflowStatus == LeaveRequestStatus.Rejected;

    // ── Delegated display properties ──────────────────────────────────────

    public    Guid   Id               => Record.Id;
    public    string Name             => Record.Name;
    public    string EmployeeId       => Record.EmployeeId;
    public    string JobTitle         => Record.JobTitle;
    public    string PhotoPath        => Record.PhotoPath;
    public    string Initials         => Record.Initials;
    public    bool   HasPhoto         => Record.HasPhoto;
    public    string Department       => Record.Department;
    public    string LeaveType        => Record.LeaveType;
    public    string LeaveTypeDisplay
    {
        get
        {
            // Accepts both the short and the full name of each type; any other name is shown as
            // received, untranslated.
            return Record.LeaveType switch
            {
                "Annual" or "Annual Leave" => Res("Leave_AnnualLeave"),
                "Sick"   or "Sick Leave"   => Res("Leave_SickLeave"),
                "Personal" or "Personal Leave" => Res("Leave_PersonalLeave"),
                "Maternity" or "Maternity Leave" => Res("Leave_MaternityLeave"),
                "Casual" or "Casual Leave" => Res("Leave_CasualLeave"),
                "Unpaid" or "Unpaid Leave" => Res("Leave_UnpaidLeave"),
                _ => Record.LeaveType
            };
        }
    }
    
    /// <summary>
    /// Returns the key itself when there is no running application or the resource is missing or
    /// not a string.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current?.Resources[key] as string ?? key;

    public    string Period           => Record.Period;
    public    int    Days             => Record.Days;
    public string RemainingBalance =>
        HRSystem.Application.Common.Localization.BackendMessageLocalizer.Translate(
            Record.RemainingBalance,
            LocalizationManager.CurrentCulture);

    /// <summary>
    /// Raises a change for RemainingBalance so bindings translate it again in the current culture.
    /// </summary>
    public void RefreshLocalized()
    {
        OnPropertyChanged(nameof(RemainingBalance));
    }

    public LeaveRequestWrapper(LeaveRequestRecord record)
    {
        Record  = record;
        // Status is copied once; later changes affect only the wrapper, never Record.
        _status = record.Status;
    }

    public static LeaveRequestWrapper FromListDto(LeaveRequestListDto dto)
    {
        var record = new LeaveRequestRecord(
            dto.Id,
            dto.Name,
            dto.EmployeeCode,
            dto.JobTitle,
            dto.PhotoPath,
            dto.Initials,
            dto.HasPhoto,
            dto.Department,
            dto.LeaveType,
            dto.Period,
            dto.Days,
            dto.RemainingBalance,
            dto.Status);
        // EmployeeEntityId takes the employee's Guid, while the record's EmployeeId string comes
        // from EmployeeCode.
        return new LeaveRequestWrapper(record) { EmployeeEntityId = dto.EmployeeId };
    }

    /// <summary>
    /// Null, unrecognised or differently cased strings map to Pending, so IsPending is true for
    /// them too.
    /// </summary>
    private static LeaveRequestStatus MapStatus(string s) => s switch
    {
        "Pending"  => LeaveRequestStatus.Pending,
        "Approved" => LeaveRequestStatus.Approved,
        "Rejected" => LeaveRequestStatus.Rejected,
        _          => LeaveRequestStatus.Pending,
    };
}
