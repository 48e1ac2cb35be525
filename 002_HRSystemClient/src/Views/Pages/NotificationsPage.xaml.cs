/*
 * Code-behind for the notifications page that only loads its XAML.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages
{
    public partial class NotificationsPage : UserControl
    {
        public NotificationsPage()
        {
            InitializeComponent();
        }
    }
}
