/*
 * Code-behind for the create-position form; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages
{
    public partial class CtlCreatePositionContent : UserControl
    {
        public CtlCreatePositionContent()
        {
            InitializeComponent();
        }
    }
}
