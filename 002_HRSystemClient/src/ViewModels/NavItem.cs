/*
 * Describes one navigation entry; the toolkit's source generator turns the two annotated fields
 * into IsActive and Label properties that raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels
{
    public partial class NavItem : ObservableObject
    {
        [ObservableProperty]
        private bool _isActive;

        [ObservableProperty]
        private string _label = string.Empty;

        // user-perms
        public string RequiredPermission { get; init; }

        // To hold the translation key (e.g. "nav_attendance")
        public string LabelKey { get; init; } = string.Empty;

        public string Icon { get; init; } = string.Empty;

        /// <summary>
        /// Page this entry targets, set once at creation.
        /// </summary>
        public PageKey PageKey { get; init; }
    }
}
