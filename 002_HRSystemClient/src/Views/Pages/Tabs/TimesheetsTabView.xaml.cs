/*
 * Code-behind whose constructor only builds the tab's XAML-defined content; it adds no event
 * handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Tabs
{
    /// <summary>
    /// Interaction logic for TimesheetsTabView.xaml
    /// </summary>
    public partial class TimesheetsTabView : UserControl
    {
        public TimesheetsTabView()
        {
            InitializeComponent();
        }
    }
}
