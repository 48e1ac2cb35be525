/*
 * Turns the leave period filter choice into the period text sent to the API. All and any unlisted
 * value give null.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

public static class LeaveFilterMapping
{
    public static string? ToApiPeriodFilter(LeavePeriodFilterKind kind) => kind switch
    {
        LeavePeriodFilterKind.All => null,
        LeavePeriodFilterKind.ThisMonth => "This Month",
        LeavePeriodFilterKind.LastMonth => "Last Month",
        LeavePeriodFilterKind.ThisQuarter => "This Quarter",
        _ => null,
    };
}
