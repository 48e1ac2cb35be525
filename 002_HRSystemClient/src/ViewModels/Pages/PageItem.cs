/*
 * Describes one page entry as an optional number paired with an active flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace HRSystem.Client.ViewModels.Pages
{
    /// <summary>
    /// As a record, two entries are equal when both Number and IsActive match.
    /// </summary>
    public record PageItem(int? Number, bool IsActive);
}
