/*
 * Code-behind for the documents page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages;

public partial class DocumentsPage : UserControl
{
    public DocumentsPage()
    {
        InitializeComponent();
    }
}
