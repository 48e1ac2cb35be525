using System.Windows.Controls;

namespace HRSystem.Client.Views.Pages.Leaves;

/// <summary>The leave requests tab: the filtered list with bulk approval, and one request's details.</summary>
public partial class RequestsView : UserControl
{
    public RequestsView()
    {
        InitializeComponent();
    }
}
